/*
 * Drives the game's scene scripts the way the host does, against a QuizServer on a free loopback
 * port, and checks their public fields and the rounds the server records in departures. Each test
 * loads a scene through Scene.Load with KEY=VALUE settings, runs 2 s of frames, then clicks public
 * methods through Scene.Click and reads the fields. Dynamic is used where one test body serves
 * both round scripts. Parallel runs are turned off because PlayerLoop, PlayerPrefs,
 * EventSystem.current, LoginManager.isLogin and Application.loadedLevelName are static, and each
 * Load resets them.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Stubs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for each test, so every test gets its own server on its own port,
/// and Dispose closes that server's listener.
/// </summary>
public class GameTests : IDisposable
{
	readonly int port = Scene.FreePort();
	readonly QuizServer server;

	public GameTests() { server = new QuizServer(port); }

	public void Dispose() { server.Dispose(); }

	// Loads the scene as the host does (which starts the game's state anew) and runs its first 2 s.
	T Open<T>(string scene, params string[] settings) where T : MonoBehaviour
	{
		// The 2 s are 20 frames of 0.1 s, so Awake and Start have run and any request yielded as a
		// WWW has finished before the caller asserts.
		T script = (T)Scene.Load(scene, "http://127.0.0.1:" + port, settings);
		Scene.Run(2);
		return script;
	}

	// Clicks the button of a right or a wrong answer, as the player does; run lets the 2 s after it pass.
	static void Answer(MonoBehaviour game, bool right, bool run = true)
	{
		string rightAnswer = (string)game.GetType().GetField("rightAnswer").GetValue(game);
		// Picks the first slot whose text equals rightAnswer, or the first whose text differs for
		// a wrong answer; First throws if no slot fits. The clicked argument names the Text field,
		// which Click passes to the method.
		string slot = new[] { "One", "Two", "Three", "Four" }.First(s => (((Text)game.GetType().GetField("answer" + s).GetValue(game)).text == rightAnswer) == right);
		Scene.Click(game, "ValidateAnswer" + slot + " answer" + slot);
		if (run) Scene.Run(2);
	}

	[Fact]
	public void GeneralRound_ScoresAnswers_ReplaysMisses_AndSendsTheRound()
	{
		// UserId makes Load set LoginManager.isLogin, and Make creates boton_soynuevo active, so
		// the false below shows the script hid it for a signed-in player.
		QuestionManager game = Open<QuestionManager>("Partida", "UserId=1", "Avatar=2");
		Assert.Equal("¿Qué es un presupuesto familiar?", game.question.text);
		Assert.Equal("Un préstamo del banco", game.answerTwo.text);
		Assert.Equal("chica_pelo_largo", game.usuario.sprite.name);
		Assert.False(game.boton_soynuevo.activeSelf);

		Answer(game, true);
		Assert.Equal("100", game.pointsText.text);
		// Worked score: a right answer gives 100, then a miss takes 40, so 100 - 40 = 60.
		Answer(game, false);
		Assert.Equal("60", game.pointsText.text);
		for (int i = 3; i <= 25; i++) Answer(game, true);
		// After 25 answers the missed second question comes back, so the round is not over yet.
		Assert.Equal("¿Cuál de estos es un gasto fijo?", game.question.text);
		Assert.False(game.popUp.activeSelf);
		Answer(game, true);

		Assert.True(game.popUp.activeSelf);
		Assert.Equal("¡¡Enhorabuena!!", game.popUpTitle.text);
		Assert.Equal("Tu puntuación ha sido de :  2660 puntos.", game.popUpContent.text);
		var round = Assert.Single(server.departures);
		Assert.Equal(("1", "1", "2660"), (round["uid"], round["id"], round["points"]));
		Assert.Equal(string.Join(",", Enumerable.Range(1, 25).Append(2)), round["questions"]);
		// The 5th, 10th, 15th and 20th right answers in a row earn 50 more.
		int[] points = Enumerable.Repeat(100, 26).ToArray();
		points[1] = -40;
		// Trace of 2660: index 1 is the miss; the run of right answers starts at index 2, so
		// indices 6, 11, 16 and 21 are its 5th, 10th, 15th and 20th. That gives 21 × 100 + 4 × 150
		// - 40 = 2660.
		points[6] = points[11] = points[16] = points[21] = 150;
		Assert.Equal(string.Join(",", points), round["answers"]);
	}

	// Both rounds, the ranking one timed with 300 s and 25 questions like the general one.
	dynamic Round(string scene)
	{
		// No UserId, so the player in these rounds is not signed in.
		return Open<MonoBehaviour>(scene, "temporizador=300", "num_preguntas_ranking=25", "RankingId=1");
	}

	[Theory]
	[InlineData("Partida")]
	[InlineData("PartidaRanking")]
	public void Round_EndsWhenTimeRunsOut_AndThePopupGoesBackToTheMenu(string scene)
	{
		dynamic game = Round(scene);
		// 400 s is 4000 frames, well past the 300 s timer.
		Scene.Click(game, "wait 400");
		Assert.True(game.popUp.activeSelf);
		Assert.Equal("Lo sentimos, el tiempo se ha acabado.", (string)game.popUpTitle.text);
		Assert.Equal(" 00 : 00 ", (string)game.TimerText.text);
		Assert.Empty(server.departures);

		Scene.Click(game, "DesactivePopUp");
		Assert.False(game.popUp.activeSelf);
		// DesactivePopUp reaches the menu only through SceneManager.LoadScene, which here just
		// sets loadedLevelName.
		Assert.Equal("Menu", Application.loadedLevelName);
	}

	[Theory]
	[InlineData("Partida")]
	[InlineData("PartidaRanking")]
	public void Lifelines_AddTwentySecondsOnce_AndBombOneWrongAnswer(string scene)
	{
		// Each pass loads a fresh round, so both lifelines start unused.
		for (int i = 0; i < 6; i++)
		{
			dynamic game = Round(scene);
			float before = game.timeLeft, bar = game.timerBar.fillAmount;
			Scene.Click(game, "TimeExtend");
			Assert.Equal(before + 20, (float)game.timeLeft);
			// With a 300 s timer, 20 s more fills 20/300 ≈ 0.0667 more of the bar; the comparison
			// allows 4 decimals.
			Assert.Equal(bar + 20f / 300, (float)game.timerBar.fillAmount, 4);
			Assert.False(game.ComodinTimer.interactable);

			Scene.Click(game, "AnswerBomb");
			Assert.False(game.ComodinBomb.interactable);
			Button[] buttons = { game.answerOneButton, game.answerTwoButton, game.answerThreeButton, game.answerFourButton };
			Assert.Single(buttons, b => !b.interactable);
			// The test expects the first answer button never to be the one the bomb disables.
			Assert.True(game.answerOneButton.interactable);
		}
	}

	[Theory]
	[InlineData("Partida")]
	[InlineData("PartidaRanking")]
	public void Hint_ShowsTheTipPageTitleAndText(string scene)
	{
		dynamic tip = Round(scene);
		Scene.Click(tip, "ActivePistaTip");
		// One frame is enough because the frame loop waits for a pending WWW before stepping the
		// coroutine.
		Scene.Run(0.1f);
		Assert.True(tip.popUpPista.activeSelf);
		Assert.Equal("Planificación del presupuesto", tip.NombrePista.text);
		Assert.Equal("Un presupuesto recoge los ingresos y los gastos previstos del hogar.\nSirve para decidir en qué gastar y cuánto ahorrar cada mes:\n"
			+ "   <b>•</b>Anota todos los ingresos.   <b>•</b>Separa los gastos fijos de los variables.   <b>•</b>Guarda una pequeña parte para imprevistos.", tip.Desarrollo.text);
		Scene.Click(tip, "DesactivePopUpPista");
		Assert.False(tip.popUpPista.activeSelf);
	}

	[Fact]
	public void RankingRound_TakesItsQuestionsCountAndTimerFromPlayerPrefs()
	{
		QuestionsRanking game = Open<QuestionsRanking>("PartidaRanking", "UserId=2", "temporizador=120", "RankingId=3", "num_preguntas_ranking=5");
		Assert.Equal(120, game.timer);
		// After the 2 s that Open runs, 118 s are left, which shows as 1:58.
		Assert.StartsWith("1:5", game.TimerText.text);
		Assert.Equal("¿Qué es un presupuesto familiar?", game.question.text);
		for (int i = 0; i < 5; i++) Answer(game, true);

		Assert.Equal("¡¡Enhorabuena!!", game.popUpTitle.text);
		var round = Assert.Single(server.departures);
		// Worked total: 4 × 100 + 150 for the fifth right in a row = 550.
		Assert.Equal(("2", "3", "550"), (round["uid"], round["id"], round["points"]));
		Assert.Equal(("1,2,3,4,5", "100,100,100,100,150"), (round["questions"], round["answers"]));
	}

	[Fact]
	public void RankingRound_RunsTheClockOnlyWhenTimed()
	{
		QuestionsRanking untimed = Open<QuestionsRanking>("PartidaRanking", "temporizador=0", "num_preguntas_ranking=5");
		// temporizador=0 makes an untimed round: the test expects this text, the bar's cover
		// shown, and timeLeft to stay at 300 after 400 s.
		Assert.Equal("Caca", untimed.TimerText.text);
		Assert.True(untimed.Tapa_barra.activeSelf);
		for (int i = 0; i < 3; i++) Answer(untimed, true);
		Scene.Click(untimed, "wait 400");
		Assert.Equal(300, untimed.timeLeft);
		Assert.False(untimed.popUp.activeSelf);

		QuestionsRanking timed = Open<QuestionsRanking>("PartidaRanking", "temporizador=60", "num_preguntas_ranking=5");
		Assert.False(timed.Tapa_barra.activeSelf);
		// Open has already run 2 s, so 60 more s pass the 60 s timer.
		Scene.Click(timed, "wait 60");
		Assert.Equal("Lo sentimos, el tiempo se ha acabado.", timed.popUpTitle.text);
	}

	[Theory]
	[InlineData("Partida")]
	[InlineData("PartidaRanking")]
	public void StreakBonuses_TenSecondsAtThree_FiftyAtFive_AndAHundredForAllTwentyFive(string scene)
	{
		dynamic game = Round(scene);
		// With Open's 2 s, the first answer comes 11 s into the round.
		Scene.Click(game, "wait 9");
		float[] gained = new float[25];
		string shown = null;
		for (int i = 0; i < 25; i++)
		{
			float before = game.timeLeft;
			shown = game.question.text;
			// run is false so timeLeft is read right after the click, before any frame passes.
			Answer(game, true, false);
			gained[i] = game.timeLeft - before;
			Scene.Run(2);
			if (i == 4) Assert.Equal("550", game.pointsText.text);
		}
		// The first answer came after 10 s, the rest in time for +3 s; the third in a row adds 10 s.
		Assert.Equal(new float[] { 0, 3, 13 }, gained.Take(3));
		// Trace of 2800: 20 answers × 100 + 4 × 150 at indices 4, 9, 14 and 19 + 200 for the 25th
		// = 2800.
		Assert.Equal("Tu puntuación ha sido de :  2800 puntos.", game.popUpContent.text);
		// The round ends on its last question: no further one is loaded behind the popup.
		Assert.Equal(shown, (string)game.question.text);
		Assert.Equal(new[] { 100, 100, 100, 100, 150 }, ((InsertManager)game.insert).List_Answer_points.Take(5));
		Assert.Equal(200, game.insert.List_Answer_points[24]);
	}

	[Theory]
	[InlineData("Partida")]
	[InlineData("PartidaRanking")]
	public void Misses_TakeFortyButNeverBelowZero_AndThreeInARowCostTenSeconds(string scene)
	{
		dynamic game = Round(scene);
		// A miss at 0 points keeps the score at 0 and records 0; the right answer after it breaks
		// the run of misses.
		Answer(game, false);
		Answer(game, true);
		float[] lost = new float[3];
		for (int i = 0; i < 3; i++)
		{
			float before = game.timeLeft;
			Answer(game, false, false);
			lost[i] = before - game.timeLeft;
			Scene.Run(2);
		}
		// Trace: 100 - 40 = 60, 60 - 40 = 20, then only 20 can go, leaving 0.
		Assert.Equal("0", game.pointsText.text);
		Assert.Equal(new float[] { 0, 0, 10 }, lost);
		Assert.Equal(new[] { 0, 100, -40, -40, -20 }, ((InsertManager)game.insert).List_Answer_points.Take(5));
	}

	[Theory]
	[InlineData("Partida")]
	[InlineData("PartidaRanking")]
	public void Retries_FollowTheMissesInTurn_AndStartAgainAfterTheLast(string scene)
	{
		dynamic game = Round(scene);
		string[] missed = new string[25];
		for (int i = 0; i < 25; i++)
		{
			missed[i] = game.question.text;
			Answer(game, false);
		}
		Assert.Equal(missed[0], (string)game.question.text);
		// Answering missed[0] right takes it out of the retries, so the next one is missed[1].
		Answer(game, true);
		Assert.Equal(missed[1], (string)game.question.text);
		// These 24 misses go through missed[1] to missed[24]; after the last, the retries start
		// again at missed[1].
		for (int i = 1; i < 25; i++) Answer(game, false);
		Assert.Equal(missed[1], (string)game.question.text);
		Assert.False(game.popUp.activeSelf);
	}

	[Fact]
	public void Profile_ShowsPointsLevelAccessoriesAndSubjects_AndOnePopupAtATime()
	{
		ProfileManager profile = Open<ProfileManager>("Perfil", "UserId=1");
		// Player 1 in data/users.json has 1500 points; the test expects 500 left to Especialista.
		Assert.Equal(("1500", "12", "Aprendiz"), (profile.puntos_text.text, profile.games_text.text, profile.nivel.text));
		Assert.Equal("¡Te quedan 500 puntos para llegar al nivel Especialista! ", profile.tequedan_text.text);
		Assert.Equal((true, false), (profile.gafas_negras.activeSelf, profile.corbata.activeSelf));
		Assert.Equal(("5", "5", "500"), (profile.EF_rightQuestions.text, profile.EF_totalQuestions.text, profile.EF_points.text));
		Assert.Equal(("1", "5", "40"), (profile.EI_rightQuestions.text, profile.EI_totalQuestions.text, profile.EI_points.text));
		Assert.Equal(255, profile.EF_image.color.r);
		// Image starts with colour (1, 1, 1, 1), so an r of 1 is the untouched default, while EF's
		// 255 was set by the script.
		Assert.Equal(1, profile.FP_image.color.r);

		Scene.Click(profile, "ActivePopUp Avatar");
		Scene.Click(profile, "ActivePopUp Pass");
		// Opening Pass while Avatar is open leaves Avatar open and Pass shut.
		Assert.Equal((true, false), (profile.popUpAvatar.activeSelf, profile.popUpPass.activeSelf));
		Scene.Click(profile, "DesactivePopUp");
		Assert.False(profile.popUpAvatar.activeSelf);
	}

	[Fact]
	public void Profile_LevelThresholds()
	{
		foreach (int points in new[] { 999, 1000, 3999, 4000 })
		{
			// Copies player 1 under a uid equal to the points. users is the same object the
			// server's listener reads, so user_points.php answers for these uids.
			JsonNode player = server.users["1"].DeepClone();
			player["points"] = points;
			server.users[points.ToString()] = player;
		}
		Assert.Equal(("Principiante", "¡Te quedan 1 puntos para llegar al nivel Aprendiz! ", 0), Level(999));
		Assert.Equal(("Aprendiz", "¡Te quedan 1000 puntos para llegar al nivel Especialista! ", 1), Level(1000));
		Assert.Equal(("Experto", "¡Te quedan 1 puntos para llegar al nivel Maestro! ", 3), Level(3999));
		// Shown thresholds: 1000 for Aprendiz, 2000 for Especialista and 4000 for Maestro; each
		// level shows one more accessory.
		Assert.Equal(("Maestro", "¡Has conseguido llegar al nivel Maestro! ", 4), Level(4000));
	}

	// The level, the points left and how many accessories show.
	(string, string, int) Level(int points)
	{
		ProfileManager p = Open<ProfileManager>("Perfil", "UserId=" + points);
		return (p.nivel.text, p.tequedan_text.text, new[] { p.gafas_negras, p.corbata, p.birrete, p.gafas_rojas }.Count(g => g.activeSelf));
	}

	[Fact]
	public void Profile_PopupsAreRefusedToAPlayerNotSignedIn()
	{
		ProfileManager profile = Open<ProfileManager>("Perfil");
		Scene.Click(profile, "ActivePopUp Avatar");
		Scene.Click(profile, "ActivePopUp Pass");
		Assert.False(profile.popUpAvatar.activeSelf || profile.popUpPass.activeSelf);
		// puntos_text keeps Text's default null, as the test expects for a player who is not
		// signed in.
		Assert.Null(profile.puntos_text.text);
	}

	[Fact]
	public void Server_RefusesARequestWithAWrongSignature()
	{
		// The script signs with its own secret, so the signatures no longer match, the server
		// answers {"ok":false}, and no question is shown.
		server.secret = "OTRO_SECRETO";
		QuestionManager game = Open<QuestionManager>("Partida");
		Assert.Null(game.question.text);
	}

	[Fact]
	public void RankingBoards_EachTabAndButtonShowsOnlyItsBoardAndBackground()
	{
		RankingManager boards = Open<RankingManager>("Ranking");
		void Shows(string board, string selected)
		{
			// ArrayImages and ArrayFondos are the arrays Wire filled from the image* and fondo*
			// fields, so a board's name is its field name.
			Assert.Equal("image" + board, Assert.Single(boards.ArrayImages, i => i.activeSelf).name);
			// A background counts as shown when its Image is enabled.
			Assert.Equal("fondo" + board, Assert.Single(boards.ArrayFondos, f => f.enabled).name);
			Assert.Equal(selected, EventSystem.current.currentSelectedGameObject.name);
		}
		Shows("General", "general");

		// A tab enables its manager, shows its own button panel and selects its first button.
		void Tab(string tab, Behaviour manager, GameObject panel, params string[] buttons)
		{
			Scene.Click(boards, tab);
			// Make creates both tab managers disabled, so enabled here is the tab's own doing.
			Assert.True(manager.enabled);
			Assert.Same(panel, Assert.Single(new[] { boards.PanelMateriasButtons, boards.PanelNivelesButtons }, p => p.activeSelf));
			// The selected object is named after its Button field, which starts with a lower-case
			// letter.
			string first = char.ToLower(buttons[0][0]) + buttons[0].Substring(1);
			Shows(buttons[0], first);
			// Clicking the panel's other buttons and then the first one again must change the
			// board but keep the selection on the first button.
			foreach (string board in buttons.Skip(1).Append(buttons[0]))
			{
				Scene.Click(boards, board);
				Shows(board, first);
			}
		}
		Tab("Materia", boards.categoryManager, boards.PanelMateriasButtons, "MateriaEF", "MateriaEI", "MateriaIN", "MateriaFM", "MateriaFP");
		Tab("Nivel", boards.nivelManager, boards.PanelNivelesButtons, "NivelPrincipiante", "NivelMaestro", "NivelExperto", "NivelEspecialista", "NivelAprendiz");

		Scene.Click(boards, "General");
		Assert.False(boards.PanelMateriasButtons.activeSelf || boards.PanelNivelesButtons.activeSelf);
		// The test expects General to leave the last tab's first button selected.
		Shows("General", "nivelPrincipiante");
	}
}
