using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using Utils;

/// <summary>
/// Runs one round: loads the questions once, shows them in order and then replays first-pass
/// misses. It scores each answer, drives the countdown and bar, runs the hint and the two
/// lifelines, and ends the round with the result popup.
/// </summary>
[RequireComponent (typeof (AudioSource))]
public class QuestionManager : MonoBehaviour
{

	// ______________________________________________  Postlistas   //

	/// <summary>
	/// Acceso al manager, que está persistente y nos dará muchas variables iniciales sobre el lenguaje etc...
	/// </summary>
	[Header("Acceso al manager")]
	public Manager manager;
	public InsertManager insert;

	/// <summary>
	///  Variables Question 
	/// </summary>
	[Header("Variables Question")]

	private bool partidaActive;

	// Textos visibles en juego
	public Text question;

	// Cuenta preguntas 
	public int questionCount;
	// Cuenta número de preguntas mal respondidas y lista de respondidas mal
	public int wrong_QuestionsCount;
	public bool wrong_Questions_Active;

	// Textos visibles en juego para las respuestas.
	public Text answerOne;
	public Text answerTwo;
	public Text answerThree;
	public Text answerFour;

	// Botones para recibir la respuesta elegida
	public Button answerOneButton;
	public Button answerTwoButton;
	public Button answerThreeButton;
	public Button answerFourButton;

	/// <summary>
	/// Parsed server reply. Questions sit at ["val"]["questions"][i] with description, tip, id and
	/// four answers, each with description and correct ("1" marks the right one).
	/// </summary>
	public JSONNode N;

	// Variables auxiliares que usaremos para saber si las respuestas son correctas.
	private string answerOneCorrect;
	private string answerTwoCorrect;
	private string answerThreeCorrect;
	private string answerFourCorrect;
	// Variables auxiliares que almacenará la respuesta correcta.
	public string rightAnswer;
	// Saber si la Baes de datos está cargada.
	private bool questionsLoaded;

	/// <summary>
	/// Partida y popUp variables.
	/// </summary>
	[Header("Variables de PopUp")]

	public GameObject popUp;

	public Text popUpTitle;
	public Text popUpContent;


	/// <summary>
	///  Variables Pista
	/// </summary>
	[Header("Variables Pista")]

	public string pistaTipUrl;
	public GameObject popUpPista;
	public Scrollbar myScrollbar;
	public Text NombrePista;
	public Text Introduccion;
	public Text Desarrollo;


	/// <summary>
	///  Variables UI
	/// </summary>

	[Header("Variables UI")]

	public int aciertos;
	public Text aciertosText;

	public int errores;
	public Text erroresText;

	public int points;
	public Text pointsText;

	//Interactividad Comodín - Disparado por el boton en la UI ------------- 30/10/2016
	public Button ComodinTimer;
	public Button ComodinBomb;

	// Registrar en BBDD
	public GameObject boton_soynuevo;
	public Text TimerText;

	// Avatares avatar
	public Image usuario;

	//interactividad btn comodín pista_general
	public GameObject botonPistaGeneral;
	public GameObject comodin_tiempo_general;

	//avatares
	public Sprite chica_coleta;
	public Sprite chica_pelo_corto;
	public Sprite chica_pelo_largo;
	public Sprite chico_pelo_corto;
	public Sprite chico_pelo_pincho;
	public Sprite chico_pelo_repeinao;

	public float timer;
	public Image timerBar;
    private float minutes;
	private float seconds;
	private float fraction;

	/// <summary>
	///  Variables Bonus
	/// </summary>	

	[Header("Bonus Variables")]

	public Text feedback;
	public GameObject bonusFeedBack;

	public GameObject rightballOne;
	public GameObject rightballTwo;
	public GameObject rightballThree;
	public GameObject rightballFour;

	public GameObject failballOne;
	public GameObject failballTwo;
	public GameObject failballThree;
	public GameObject failballFour;

	public Sprite acierto;
	public Sprite veniVidiVinci;
	public Sprite fiveRightconsecutive;
	public Sprite thunderAnswer;
	public Sprite wrong;
	public Sprite auditorSprite;

	/// <summary>
	/// auditor counts misses in a row; consecutive counts hits in a row.
	/// </summary>
	public int auditor;
	public int consecutive;

	/// <summary>
	///  Sound Variables
	/// </summary>	

	[Header("Sound Variables")]

	public AudioSource audio;

	/// <summary>
	/// Indexes used: 0 correct, 1 fast answer, 2 three in a row, 3 five-streak and perfect round, 4
	/// wrong, 5 three misses in a row.
	/// </summary>
	public AudioClip[] audioArray;

	/// <summary>
	///  Variables base de datos
	/// </summary>

	[Header("Variables BBDD")]

	public int t = 1;
	public int n = 25;

	public string server = "http://www.quizserver.example";
	public string apiFunction = "/reto/api/questions.php";
	private string secret = "YOUR_API_SECRET";
	public string SimpleProxy = "http://www.quizserver.example/reto/ba-simple-proxy.php?url=";

	/// <summary>
	/// Holds 0-based question indexes missed in the first pass, in the order they were missed.
	/// </summary>
	public List<int> List_Wrong_Questions = new List<int>(new int[25]);

	private string questionId = string.Empty;

	// Lista para los comdínes - antres eran private, por la duda las pongo public
	public Button[] wrongAnswers = new Button[4];

	/// <summary>
	///  Timer
	/// </summary>
	[Header("Timer variables")]
	public float timeLeft = 300;
	public float extendedTime = 20f;
	public float waitTime = 1.5f;
	public float thunderAnswerTimer = 10f;

	void Awake(){
		// GetInt returns 0 when the key is unset, so a first run also falls back to ranking "1"
		// with 25 questions.
		if (PlayerPrefs.GetInt ("RankingON") == 0) {
			PlayerPrefs.SetString ("RankingId", "1");
			PlayerPrefs.SetInt ("num_preguntas_ranking", 25);
			Debug.Log("Jugamos en el Ranking " + PlayerPrefs.GetString("RankingId") + " que tiene " + PlayerPrefs.GetInt("num_preguntas_ranking") + " preguntas.");

		}
	}

	void Start()
	{
		partidaActive = true;

		botonPistaGeneral.SetActive (true);
		comodin_tiempo_general.SetActive (true);

		questionCount = 0;
		questionsLoaded = false;
		// timer keeps the starting time as the bar's full scale. With 300 s, each second drains
		// 1/300 of the bar, and the +20 s lifeline refills 20/300.
		this.timer = timeLeft;
		audio = GetComponent<AudioSource> ();

		// Obtener los datos de la API direca desde la BBDD para con un coutine
		StartCoroutine(ChargeQuestion());

		if (LoginManager.isLogin) {
			boton_soynuevo.SetActive (false);
		}
		SetAvatar ();
	}

	void Update()
	{
		
		if(partidaActive){
		//Clock2
		if (timeLeft > 0){
				timeLeft -= Time.deltaTime;
				int minutes = Mathf.FloorToInt(timeLeft / 60F);
				int seconds = Mathf.FloorToInt(timeLeft - minutes * 60);
				TimerText.text = string.Format("{0:0}:{1:00}", minutes, seconds);

				// Counts down alongside the clock. ChargeQuestion resets it to 10 on every load,
				// so a non-negative value means the answer came within 10 s.
				thunderAnswerTimer -= Time.deltaTime;
				timerBar.fillAmount -=  Time.deltaTime / timer;
			}
			// ActivePopUp clears partidaActive, so this branch runs only once when time runs out.
			if (timeLeft <= 0 ){
				ActivePopUp(true);
				timeLeft = 0;
				TimerText.text = " 00 : 00 ";


			}
		}
	}

	/// <summary>
	/// Comodines.
	/// </summary>
	public void TimeExtend(){
		timeLeft = timeLeft + extendedTime;
		timerBar.fillAmount = timerBar.fillAmount  + extendedTime/ timer;
		ComodinTimer.interactable = false;
	}

	public void AnswerBomb(){
		ComodinBomb.interactable = false;

		// Copiar los botones que no estan correctos a una lista provisonal
		List<int> answersValidate = new List<int>(wrongAnswers.Length);
		for (int i = 0; i < wrongAnswers.Length; i++)
		{
			if (wrongAnswers[i] != null)
			{
				answersValidate.Add(i);
			}

		}

		// Elegir una respuesta aleatoria y deshabilitarla
		if (answersValidate.Count > 0)
		{
			// Only non-null slots are candidates. If none are filled, the lifeline is spent and
			// nothing is disabled.
			int choice = answersValidate[Random.Range(0, answersValidate.Count)];
			wrongAnswers[choice].interactable = false;
		}
	}
	/// <summary> 
	/// ActivePistaTip :
	///  Lanza corutina ChargeTip() 
	///  Pone el Evento a NULL 
	/// ChargeTip :
	///  Descarga la pista de la pregunta actual a través del proxy
	///  Cambia los caracteres extraños
	///  Busca la etiqueta NOMBRE y la INTRODUCCION, recorta el texto y lo pasa a los textos visibles en Canvas
	///  Activamos popup de pista.
	///  Situamos ScrollBar && listo
	/// DesactivePopUpPista()
	/// </summary>
	public void ActivePistaTip()
	{
		StartCoroutine(ChargeTip());
		// Clears the UI selection so the clicked button does not stay selected.
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);	

	}
	IEnumerator ChargeTip(){

		Debug.Log(pistaTipUrl);
		WWW www = new WWW(SimpleProxy + pistaTipUrl);
		yield return www;
		Debug.Log(www.text);


		string tip = www.text;
		tip = Regex.Replace(tip, "&nbsp;", " ");
		// These replacements leave a stray ";" after the letter, e.g. "&aacute;" becomes "á;". The
		// next line removes it, so it must run after this one.
		tip = tip.Replace("&aacute", "á").Replace("&eacute", "é").Replace("&iacute", "í").Replace("&Iacute;", "í").Replace("&oacute", "ó").Replace("&uacute", "ú");
		tip = tip.Replace("á;", "á").Replace("é;", "é").Replace("í;", "í").Replace("ó;", "ó").Replace("ú;", "ú");	



		// The body is still JSON-escaped text, so these match the literal six characters
		// backslash-u-XXXX, not already decoded characters.
		tip = tip.Replace("\\u00fc", "ü").Replace("\\u00e1", "á").Replace("\\u00e9", "é").Replace("\\u00c9", "é").Replace("\\u00ed", "í").Replace("\\u00cd", "í").Replace("\\u00f3", "ó").Replace("\\u00fa", "ú").Replace("\\u00da", "ú").Replace("\\u00f1", "ñ");
		tip = tip.Replace("\\u201c", "'").Replace("\\u201d", "'");
		tip = tip.Replace("&ntilde", "ñ").Replace("ñ;", "ñ");
		tip = tip.Replace("\\u20ac", "€");
		// Each <li> becomes a plain-text marker so it survives the tag-stripping regex; later
		// "X-X"/"Y-Y" turn into rich-text <b></b>, giving a bold bullet.
		tip = tip.Replace("<li>", "   X-X•Y-Y");



		// The pattern matches the escaped closing tag "<\/h1>" as it appears in JSON text. If
		// either match fails, Groups[1].Value is empty and the title ends up empty.
		Match m1 = Regex.Match(tip, "<!-- NOMBRE(.*)<\\\\/h1>");
		m1 = Regex.Match(m1.Value, "<h1>(.*)<span");
		string txt1 = Regex.Replace(m1.Groups[1].Value, "<br>", "\n");
		txt1 = Regex.Replace(txt1, "<[^>]*>", string.Empty);
		txt1 = txt1.Replace("X-X", "<b>").Replace("Y-Y", "</b>");
		txt1 = txt1.Replace("\\/", "/");
		// Literal backslash-n and backslash-r escape pairs become real line breaks.
		txt1 = txt1.Replace("\\n", "\n");
		txt1 = txt1.Replace("\\r", "\n");



		Match m2 = Regex.Match(tip, "<!-- INTRODUCCION(.*)<!--LIMPIAR");
		m2 = Regex.Match(m2.Value, "texto['\"]>(.*)<\\\\/div>");
		string txt2 = Regex.Replace(m2.Groups[1].Value, "<br>", "\n");
		txt2 = Regex.Replace(txt2, "<[^>]*>", string.Empty);
		txt2 = txt2.Replace("X-X", "<b>").Replace("Y-Y", "</b>");

		txt2 = txt2.Replace("\\/", "/");
		txt2 = txt2.Replace("\\n", "\n");
		txt2 = txt2.Replace("\\r", "\n");

		txt2 = txt2.Replace("\t", " ");
		txt2 = txt2.Replace("\\\"", "\"");
		Debug.Log("T1 :" + txt1);
		Debug.Log("T2 :" + txt2);


		NombrePista.text = txt1;
		Desarrollo.text = txt2;

		popUpPista.SetActive(true);

		// A value of 1 puts the scrollbar at the top of the content.
		myScrollbar.value = 1;


	}
	// Se dispara por onclik del boton whit evento en el inspector
	public void DesactivePopUpPista()
	{
		popUpPista.SetActive(false);

	}	
	/// <summary>
	/// PopUp Part
	/// </summary>
	public void ActivePopUp(bool timeFinish)
	{
		// The score is saved before the popup. It is submitted only for logged-in players, whether
		// time ran out or all 25 were answered.
		PlayerPrefs.SetInt("puntos", points);
		popUp.SetActive(true);

        //Comienzo insert 
		if (LoginManager.isLogin) {
			StartCoroutine (insert.Departure(points));
		}
		//Final Insert


		if (timeFinish)
		{
			partidaActive = false;
			PlayerPrefs.SetInt("puntos", points);
			popUpTitle.text = "Lo sentimos, el tiempo se ha acabado.";
			popUpContent.text = "Tu puntuación ha sido de :  " + points + " puntos.";

		}else{

			partidaActive = false;
			PlayerPrefs.SetInt("puntos", points);
			popUpTitle.text = "¡¡Enhorabuena!!";
			popUpContent.text = "Tu puntuación ha sido de :  " + points + " puntos.";
		}
	}


	public void DesactivePopUp()
	{
		popUp.SetActive(false);
		manager.Menu();
	}

	/// <summary>
	/// Validate the answer to know if it is correct or not.
	/// </summary>
	/// <param name="answer">Answer.</param>
	public void ValidateAnswerOne(Text answer)
	{
		// Matches by displayed text, so any answer whose text equals the correct one also counts
		// as right.
		if (answer.text == rightAnswer)
		{
			SumaPuntos();
			rightballOne.SetActive(true);
		}
		else
		{
			RestaPuntos();
			failballOne.SetActive(true);
		}


	}
	public void ValidateAnswerTwo(Text answer)
	{
		if (answer.text == rightAnswer)
		{
			SumaPuntos();
			rightballTwo.SetActive(true);
		}else{
			RestaPuntos();
			failballTwo.SetActive(true);

		}
	}
	public void ValidateAnswerThree(Text answer)
	{
		if (answer.text == rightAnswer)
		{
			SumaPuntos();
			rightballThree.SetActive(true);


		}else{
			RestaPuntos();
			failballThree.SetActive(true);

		}
	}
	public void ValidateAnswerFour(Text answer)
	{
		if (answer.text == rightAnswer)
		{
			SumaPuntos();
			rightballFour.SetActive(true);

		}else{
			RestaPuntos();
			failballFour.SetActive(true);

		}

	}
	/// <summary>
	/// Adds 100 per hit. The bonuses below are checked in order, and the feedback text and sprite
	/// of the last one that fires win. puntos keeps this answer's total for the submission list.
	/// </summary>
	private void SumaPuntos(){
		int puntos = 0;

		feedback.text = "¡¡Correcto!! ";
		audio.clip = audioArray[0];
		audio.Play();

		bonusFeedBack.SetActive(true);
		bonusFeedBack.GetComponent<Image>().sprite = acierto;



		auditor = 0;

		aciertos++;
		aciertosText.text = "" + aciertos;

		this.points = this.points + 100;
        puntos = puntos + 100;
		pointsText.text = "" + points;


		// Fast-answer bonus: +3 s and 3/timer of the bar.
		if(thunderAnswerTimer >= 0){
			this.timeLeft = this.timeLeft + 3;
			this.timerBar.fillAmount = this.timerBar.fillAmount + (3f / this.timer);

			Debug.Log( "¡¡Respuesta relámpago, +3 segundos!! ");
			feedback.text = "¡¡Respuesta relámpago, +3 segundos!! ";
			bonusFeedBack.GetComponent<Image>().sprite = thunderAnswer;
			audio.clip = audioArray[1];
			audio.Play();

		}
		consecutive++;
		// Equals 3, not a multiple, so the +10 s fires once per streak.
		if (consecutive == 3){
			this.timeLeft = this.timeLeft + 10;
			this.timerBar.fillAmount = this.timerBar.fillAmount + (10f / this.timer);

			Debug.Log( "¡¡3 consecutivos!!, +10 segundos!! ");
			feedback.text = "¡¡3 consecutivos, +10 segundos!! ";
			bonusFeedBack.GetComponent<Image>().sprite = veniVidiVinci;
			audio.clip = audioArray[2];
			audio.Play();
		}
		// Example: the fifth straight hit records 100 + 50 = 150 points for that answer.
		if (consecutive == 5 || consecutive == 10 ||consecutive == 15 ||consecutive == 20){
			this.points = this.points + 50;
            puntos = puntos +50;
			pointsText.text = "" + points;

			Debug.Log( "5 consecutivos, +50 puntos!! ");
			feedback.text = "¡¡5 consecutivos, +50 puntos!! ";
			bonusFeedBack.GetComponent<Image>().sprite = fiveRightconsecutive;
			audio.clip = audioArray[3];
			audio.Play();
		}
		// Acierta las 25....
		if (aciertos == 25 && consecutive == 25){
			this.points = this.points + 100;
            puntos = puntos +100;
			pointsText.text = "" + points;

			Debug.Log( "25 consecutivos, +100 puntos extra!! ");
			feedback.text = "¡¡25 consecutivos, +100 puntos extra!! ";

			this.consecutive = 0;

			bonusFeedBack.SetActive(true);
			bonusFeedBack.GetComponent<Image>().sprite = acierto;
			audio.clip = audioArray[3];
			audio.Play();

		}

		// wrong_QuestionsCount was already advanced on load, so index - 1 is the question now
		// shown. A hit removes it from the retry list and steps the index back, so the next
		// entry, which moves into its slot, is not skipped.
		if (wrong_Questions_Active) {
			Debug.Log(List_Wrong_Questions[wrong_QuestionsCount - 1]);
			// questionCount was incremented when the question loaded, so questionCount - 1 is the
			// slot of the current answer.
			insert.List_Answer_points[questionCount - 1] = puntos;
			// A la salida de la función  que la elimine... de la lista
			List_Wrong_Questions.RemoveAt(wrong_QuestionsCount - 1);
			wrong_QuestionsCount--;

		} else {
			insert.List_Answer_points[questionCount - 1] = puntos;
		}




		StartCoroutine(ChargeQuestion());

	}

	private void RestaPuntos(){
		// Cuando se falla una pregunta mal respondida pasamos a la siguiente
		if (wrong_Questions_Active) {
			// Solo 1 fallo por pregunta mal respondida, una vez mas...
			Debug.Log(" 2º Error... en pregunta mal respondida " + List_Wrong_Questions[wrong_QuestionsCount - 1] + " / 25   Pasamos a la siguiente ... ");

		} else {
			List_Wrong_Questions[errores]=(questionCount - 1);
			Debug.Log(" Pregunta " + List_Wrong_Questions[errores].ToString() + " / 24 mal respondida. Añadida a Lista de mal respondidas ");
		}



		feedback.text = "Error... ";
		bonusFeedBack.SetActive(true);
		bonusFeedBack.GetComponent<Image>().sprite = wrong;
		audio.clip = audioArray[4];
		audio.Play();

		errores++;
		erroresText.text = "" + errores;

		consecutive = 0;

		// The penalty is 40 but the score never drops below 0, and the recorded value is the
		// actual loss. Example: 25 points records -25 and leaves 0; 0 points records 0.
		if (points >= 40){
			points = points - 40;
			insert.List_Answer_points[questionCount-1] = -40;
		}else if(points < 40 && points != 0){
			insert.List_Answer_points[questionCount-1] = -points;
			points = 0;
		}else if(points == 0){
			points = 0;
			insert.List_Answer_points[questionCount-1] = 0;
		}
			
		pointsText.text = "" + points;

		// auditor counts misses in a row (SumaPuntos resets it). Every third one costs 10 s.
		auditor++;
		if (auditor == 3){
			auditor = 0;
			this.timeLeft = this.timeLeft - 10;
			this.timerBar.fillAmount = this.timerBar.fillAmount - (10f / this.timer);

			Debug.Log( "3 Fallos consecutivos, -10 segundos... ");
			feedback.text = "3 Fallos consecutivos, -10 segundos... ";
			bonusFeedBack.GetComponent<Image>().sprite = auditorSprite;
			audio.clip = audioArray[5];
			audio.Play();
		}


		insert.List_Answer_ID.Insert(questionCount,"0");
		insert.List_Answer_points.Insert(questionCount, 0);

		StartCoroutine (ChargeQuestion());


	} 
	/// <summary>
	/// Iterates the questions 
	/// Recibe datos de la API , lanza las preguntas primero las 25 y luego las de respuestas mal respondidass.
	/// </summary>
	/// <returns>The question.</returns>
	IEnumerator ChargeQuestion()
	{

		// Si tiene 25 aciertos
		if (aciertos == 25) {
			// Activa popup final indicando que ha acertado todas
			ActivePopUp (false);
			yield break;

			// Si va 25 falladas  

		}else if (questionCount >= 25 && aciertos < 25) {
			if (wrong_QuestionsCount > 0) {
				// A stored 0, or the list's end when every question was missed, is taken as the end
				// of the retry list, and the walk restarts at its first entry.
				if (wrong_QuestionsCount == List_Wrong_Questions.Count || List_Wrong_Questions [wrong_QuestionsCount] == 0) {
					wrong_QuestionsCount = 0;
					Debug.Log ("Hemos agotado las preguntas mal respondidas sin responderlas bien, volvemos a la primera de la lista de mal respondidas +++++++++++++++++++++++++++++++++++++++++++++++++++++");
				}
			}
			if (!wrong_Questions_Active) {
				Debug.Log (" Ahora vamos cargar preguntas mal respondidas ------------------------------------------------------------------------- ");
			}

			wrong_Questions_Active = true;

			// Retry entries are indexes into the same questions array, so the original question is
			// shown again.
			question.text = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["description"];
			pistaTipUrl = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["tip"];
			questionId = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["id"];

			// Written before the increment, so the answer handlers later reach this slot as
			// questionCount - 1.
			insert.List_Answer_ID [questionCount] = questionId;

			questionCount++;

			// The slots are cleared only while the bomb lifeline is unused; after it is spent they
			// keep their earlier buttons.
			if (ComodinBomb.interactable) {
				for (int i = 0; i < wrongAnswers.Length; i++) {
					wrongAnswers [i] = null;
				}
			}

			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

			// Respuestas
			answerOne.text = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [0] ["description"];
			if(!answerOneButton.interactable){
				answerOneButton.interactable = true;
			}
			answerOneCorrect = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [0] ["correct"];
			if (answerOneCorrect == "1") {
				rightAnswer = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [0] ["description"];
			} else {
				wrongAnswers [0] = answerOneButton;
			}

			answerTwo.text = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [1] ["description"];
			if(!answerTwoButton.interactable){
				answerTwoButton.interactable = true;
			}
			answerTwoCorrect = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [1] ["correct"];
			if (answerTwoCorrect == "1") {
				rightAnswer = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [1] ["description"];
			} else {
				wrongAnswers [1] = answerTwoButton;
			}

			answerThree.text = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [2] ["description"];
			if(!answerThreeButton.interactable){
				answerThreeButton.interactable = true;
			}
			answerThreeCorrect = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [2] ["correct"];
			if (answerThreeCorrect == "1") {
				rightAnswer = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [2] ["description"];
			} else {
				wrongAnswers [2] = answerThreeButton;

			}

			answerFour.text = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [3] ["description"];
			if(!answerFourButton.interactable){
				answerFourButton.interactable = true;
			}
			answerFourCorrect = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [3] ["correct"];
			if (answerFourCorrect == "1") {
				rightAnswer = N ["val"] ["questions"] [List_Wrong_Questions[wrong_QuestionsCount]] ["answers"] [3] ["description"];
			} else {
				wrongAnswers [3] = answerFourButton;
			}

			Debug.Log (" Cargada pregunta mal respondida " + List_Wrong_Questions[wrong_QuestionsCount] + " / 25 ");
			wrong_QuestionsCount++;
			thunderAnswerTimer = 10f;

		}

		// In retry mode the new question is already on screen, so this only delays input. In the
		// first pass the wait comes before the next question appears.
		if (questionCount > 0) {

			answerOneButton.interactable = false;
			answerTwoButton.interactable = false;
			answerThreeButton.interactable = false;
			answerFourButton.interactable = false;

			yield return new WaitForSeconds(waitTime);


			answerOneButton.interactable = true;
			answerTwoButton.interactable = true;
			answerThreeButton.interactable = true;
			answerFourButton.interactable = true;

			rightballOne.SetActive(false);
			rightballTwo.SetActive(false);
			rightballThree.SetActive(false);
			rightballFour.SetActive(false);
			failballOne.SetActive(false);
			failballTwo.SetActive(false);
			failballThree.SetActive(false);
			failballFour.SetActive(false);

			feedback.text = "    ";
			bonusFeedBack.SetActive(false);

		}



		//preguntas nuevas
		if (!questionsLoaded) {
			// The query sends t, n and id=1. Example:
			// "/reto/api/questions.php?t=1&n=25&id=1" plus secret is MD5-hashed and sent as h, so
			// changing any key, value or their order changes h.
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("t", t.ToString());
			parameters.Add("n", n.ToString());
			parameters.Add("id", 1.ToString());
			string[] pairs = new string[parameters.Count];
			int i = 0;
			foreach(KeyValuePair<string, string> kvp in parameters)
			{
				pairs[i] = kvp.Key + "=" + kvp.Value;
				i++;
			}
			string cleanURL = apiFunction + "?" + string.Join("&", pairs);
			string hash = Utils.Utils.Md5Sum(cleanURL + secret);
			Debug.Log(server + cleanURL + "&h=" + hash);


			WWW www = new WWW(server + cleanURL + "&h=" + hash);
			yield return www;
			Debug.Log(www.text);


			// N is parsed once and reused for the whole round, including retries.
			N = JSONNode.Parse(www.text);
			Debug.Log (N ["ok"]);
			questionsLoaded = true;

		}




		// Runs only in the first pass; after 25 loads the retry branch above takes over.
		if (!wrong_Questions_Active) {
			question.text = N ["val"] ["questions"] [questionCount] ["description"];
			pistaTipUrl = N ["val"] ["questions"] [questionCount] ["tip"];
			questionId = N ["val"] ["questions"] [questionCount] ["id"];

			insert.List_Answer_ID [questionCount] = questionId;



			if (ComodinBomb.interactable) {
				for (int i = 0; i < wrongAnswers.Length; i++) {
					wrongAnswers [i] = null;
				}
			}

			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
			
			// Respuestas
			answerOne.text = N ["val"] ["questions"] [questionCount] ["answers"] [0] ["description"];
			if(!answerOneButton.interactable){
				answerOneButton.interactable = true;
			}
			answerOneCorrect = N ["val"] ["questions"] [questionCount] ["answers"] [0] ["correct"];
			if (answerOneCorrect == "1") {
				rightAnswer = N ["val"] ["questions"] [questionCount] ["answers"] [0] ["description"];
			} else {
				wrongAnswers [0] = answerOneButton;
			}

			answerTwo.text = N ["val"] ["questions"] [questionCount] ["answers"] [1] ["description"];
			if(!answerTwoButton.interactable){
				answerTwoButton.interactable = true;
			}
			answerTwoCorrect = N ["val"] ["questions"] [questionCount] ["answers"] [1] ["correct"];
			if (answerTwoCorrect == "1") {
				rightAnswer = N ["val"] ["questions"] [questionCount] ["answers"] [1] ["description"];
			} else {
				wrongAnswers [1] = answerTwoButton;
			}

			answerThree.text = N ["val"] ["questions"] [questionCount] ["answers"] [2] ["description"];
			if(!answerThreeButton.interactable){
				answerThreeButton.interactable = true;
			}
			answerThreeCorrect = N ["val"] ["questions"] [questionCount] ["answers"] [2] ["correct"];
			if (answerThreeCorrect == "1") {
				rightAnswer = N ["val"] ["questions"] [questionCount] ["answers"] [2] ["description"];
			} else {
				wrongAnswers [2] = answerThreeButton;

			}

			answerFour.text = N ["val"] ["questions"] [questionCount] ["answers"] [3] ["description"];
			if(!answerFourButton.interactable){
				answerFourButton.interactable = true;
			}
			answerFourCorrect = N ["val"] ["questions"] [questionCount] ["answers"] [3] ["correct"];
			if (answerFourCorrect == "1") {
				rightAnswer = N ["val"] ["questions"] [questionCount] ["answers"] [3] ["description"];
			} else {
				wrongAnswers [3] = answerFourButton;
			}

			// The index is 0-based, so the last first-pass question logs as 24.
			Debug.Log (" Cargada pregunta " + questionCount + " / 24");
			questionCount++;
			thunderAnswerTimer = 10f;
		}
	}

	public void SetAvatar(){

		// An unknown or missing value leaves the sprite already set on the Image.
		switch(PlayerPrefs.GetString("Avatar")){
		case "0":
			usuario.sprite = chica_coleta;
			break;
		case "1":
			usuario.sprite = chica_pelo_corto;
			break;
		case "2":
			usuario.sprite = chica_pelo_largo;
			break;
		case "3":
			usuario.sprite = chico_pelo_corto;
			break;
		case "4":
			usuario.sprite = chico_pelo_pincho;
			break;
		case "5":
			usuario.sprite = chico_pelo_repeinao;
			break;
		}
	}
}
