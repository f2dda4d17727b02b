/*
 * Runs a ranking quiz round in a Unity scene, timed or untimed. It downloads a set of n questions
 * once as JSON and shows them one at a time with four answers. Each answer is scored, and the
 * missed questions are then repeated until every question has been answered right or the clock
 * runs out. ChargeQuestion is the hub: Start calls it first, and SumaPuntos or RestaPuntos call it
 * after each answer, so questionCount, wrong_QuestionsCount and List_Wrong_Questions are shared
 * state that these three methods advance in step. Per-answer points and question ids are written
 * into lists held by the InsertManager. ActivePopUp ends the round by saving the score to
 * PlayerPrefs and, for a logged-in user, starting insert.Departure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using Utils;


/// <summary>
/// Needs an AudioSource on the same object, which Start fetches. SumaPuntos and RestaPuntos play
/// feedback clips from audioArray by fixed indices 0 to 5, so the array must hold at least six
/// clips.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class QuestionsRanking : MonoBehaviour {

    [Header("Acceso al manager")]
    public Manager manager;
    public InsertManager insert;

    [Header("Variables BBDD")]

    int t = 1;
    /// <summary>
    /// Number of questions in the round. Start replaces the inspector value with the
    /// num_preguntas_ranking preference. It is sent to the server as the n parameter and compared
    /// with aciertos to end the round.
    /// </summary>
    public int n = 25;
    private string id;
    /// <summary>
    /// Read from the RankingId preference in Start and sent to the server as the id parameter.
    /// </summary>
    public string rankingId = string.Empty;
    public string server = "http://www.quizserver.example";
    public string apiFunction = "/quiz/api/questions_ranking.php";
    /// <summary>
    /// Appended to the request path only to compute the h digest in ChargeQuestion; it is not
    /// itself part of the query.
    /// </summary>
    private string secret = "YOUR_API_SECRET";
    /// <summary>
    /// Prefix placed in front of the tip address in ChargeTip, so each tip is requested through
    /// this proxy endpoint.
    /// </summary>
    public string SimpleProxy = "http://www.quizserver.example/quiz/ba-simple-proxy.php?url=";
    /// <summary>
    /// Parsed question set, filled by the first ChargeQuestion call and read by index for every
    /// later question.
    /// </summary>
    public JSONNode N;


    [Header("Variables Question")]

    public bool partidaConTiempoActive;

    public Text question;
    /// <summary>
    /// Count of questions loaded so far, repeats included. It is advanced at load time, so while a
    /// question is on screen its own slot in the InsertManager lists is questionCount - 1.
    /// </summary>
    public int questionCount;
    /// <summary>
    /// Position in List_Wrong_Questions of the next missed question to repeat. Like questionCount,
    /// it runs one ahead of the question shown.
    /// </summary>
    public int wrong_QuestionsCount;
    /// <summary>
    /// Indices into the question set of the questions missed in the first pass, written in order at
    /// position errores. Start sizes it to n zeros.
    /// </summary>
    public List<int> List_Wrong_Questions = new List<int>();
    /// <summary>
    /// Becomes true once the first pass of n loads is over. From then on, ChargeQuestion only
    /// repeats missed questions.
    /// </summary>
    public bool wrong_Questions_Active;

    string questionId = string.Empty;

    public Text answerOne;
    public Text answerTwo;
    public Text answerThree;
    public Text answerFour;

    public Button answerOneButton;
    public Button answerTwoButton;
    public Button answerThreeButton;
    public Button answerFourButton;

    /// <summary>
    /// Buttons of the current question's incorrect answers, indexed by answer slot. The correct
    /// slot is left null so AnswerBomb skips it.
    /// </summary>
    public Button[] wrongAnswers = new Button[4];

    string answerOneCorrect;
    string answerTwoCorrect;
    string answerThreeCorrect;
    string answerFourCorrect;
    /// <summary>
    /// Description text of the answer marked correct; the Validate methods compare the pressed
    /// button's label with it.
    /// </summary>
    public string rightAnswer;

    /// <summary>
    /// Guards the single download in ChargeQuestion.
    /// </summary>
    bool questionsLoaded = false;

    [Header("Variables de PopUp")]

    public GameObject popUp;
    public Text popUpTitle;
    public Text popUpContent;

    [Header("Variables Pista")]

    string pistaTipUrl;
    public GameObject popUpPista;
    public Scrollbar myScrollbar;
    public Text NombrePista;
    public Text Introduccion;
    public Text Desarrollo;

    [Header("Variables UI")]

    public int aciertos = 0 ;
    public Text aciertosText;
    /// <summary>
    /// Count of wrong answers across the whole round, repeats included. RestaPuntos uses its value
    /// before the increment as the next free position in List_Wrong_Questions.
    /// </summary>
    public int errores = 0;
    public Text erroresText;
    /// <summary>
    /// Running score, which RestaPuntos keeps at 0 or above.
    /// </summary>
    public int points = 0;
    public Text pointsText;

    public Button ComodinTimer;
    public Button ComodinBomb;

    public GameObject boton_soynuevo;
    public Text TimerText;
    public Image usuario;
    public GameObject Tapa_barra;
    public GameObject botonPistaRankings;
    public GameObject comodin_tiempo_rankings;
    public Sprite chica_coleta;
    public Sprite chica_pelo_corto;
    public Sprite chica_pelo_largo;
    public Sprite chico_pelo_corto;
    public Sprite chico_pelo_pincho;
    public Sprite chico_pelo_repeinao;

    [Header("Timer variables")]

    public float timer;
    /// <summary>
    /// Seconds left on the clock. Start may replace it from the temporizador preference, and
    /// bonuses, penalties and TimeExtend move it.
    /// </summary>
    public float timeLeft = 300.0f;
    public float extendedTime = 20f;
    /// <summary>
    /// Pause in seconds between an answer and the next question, during which the answer buttons
    /// are locked.
    /// </summary>
    public float waitTime = 1.5f;
    /// <summary>
    /// Seconds left to earn the quick-answer bonus on the current question. It is reset to 10 at
    /// each load and counted down only by the timed clock in Update.
    /// </summary>
    public float thunderAnswerTimer = 10;
    public Image timerBar;

    float minutes;
    float seconds;
    float fraction;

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
    /// Run of consecutive wrong answers, cleared by any right answer and after each third miss.
    /// </summary>
    public int auditor = 0;
    /// <summary>
    /// Run of consecutive right answers, cleared by any miss and after the 25-in-a-row bonus.
    /// </summary>
    public int consecutive = 0;

    [Header("Sound Variables")]
    public AudioSource audio;
    public AudioClip[] audioArray;

    // Use this for initialization

    void Start()
    {

        Debug.Log("Temporizador del ranking =  " + PlayerPrefs.GetString("temporizador"));
        // The temporizador preference must hold an integer, since int.Parse throws on an empty or
        // non-numeric string. 0 makes the round untimed and covers the timer bar. A value above 48
        // becomes the clock in seconds, so 120 gives a round that starts at 2:00. Any other value
        // matches neither branch and leaves partidaConTiempoActive and timeLeft at their inspector
        // values.
        if (int.Parse(PlayerPrefs.GetString("temporizador")) == 0)
        {
            partidaConTiempoActive = false;
            TimerText.text = "Caca";
            Tapa_barra.SetActive(true);
        }
        else if (int.Parse(PlayerPrefs.GetString("temporizador")) > 48)
        {
            partidaConTiempoActive = true;
            timeLeft = int.Parse(PlayerPrefs.GetString("temporizador"));
            Debug.Log("Activamos temporizador del ranking con " + PlayerPrefs.GetString("temporizador") + " segundos.");
        }
        botonPistaRankings.SetActive(true);
        comodin_tiempo_rankings.SetActive(true);

        rankingId = PlayerPrefs.GetString("RankingId");
        n = PlayerPrefs.GetInt("num_preguntas_ranking");

        // One zero per question, so RestaPuntos can write List_Wrong_Questions by index without
        // growing it.
        for (int i = 0; i <= PlayerPrefs.GetInt("num_preguntas_ranking") -1 ; i++) {

            List_Wrong_Questions.Add(0);  
        }
            
        questionCount = 0;
        questionsLoaded = false;

        // timer keeps the starting duration, and every change to timerBar.fillAmount divides
        // seconds by it, so the bar runs from full to empty over that duration. With 300 seconds,
        // a 20-second extension adds 20 / 300, about 0.067, to the fill.
        timer = timeLeft;

        audio = GetComponent<AudioSource>();
        // The first call downloads the question set and shows question 0 without the answer pause,
        // because questionCount is still 0.
        StartCoroutine(ChargeQuestion());

        if (LoginManager.isLogin)
        {
            boton_soynuevo.SetActive(false);
        }

        SetAvatar();
        Debug.Log("Jugamos en el Ranking " + PlayerPrefs.GetString("RankingId") + " que tiene " + PlayerPrefs.GetInt("num_preguntas_ranking") + " preguntas.");

    }

    void Update()
    {

        if (partidaConTiempoActive == true)
        {

            // ActivePopUp clears partidaConTiempoActive, so once time is out the end popup is
            // raised on a single frame rather than on every frame after it.
            if (timeLeft > 0)
            {
                timeLeft -= Time.deltaTime;
                // For example, 125.4 seconds gives minutes 2 and seconds 5, shown as 2:05.
                minutes = Mathf.FloorToInt(timeLeft / 60);
                seconds = Mathf.FloorToInt(timeLeft - minutes * 60);
                TimerText.text = string.Format("{0:0}:{1:00}", minutes, seconds);
                // The quick-answer window counts down only here, so in an untimed round it never
                // runs out; SumaPuntos also requires a timed round for that bonus.
                thunderAnswerTimer -= Time.deltaTime;
                timerBar.fillAmount -= Time.deltaTime / timer;

            }


            if (timeLeft <= 0)
            {
                ActivePopUp(true);
                timeLeft = 0;
                TimerText.text = " 00 : 00 ";
            }

        }

    }

    public void TimeExtend()
    {
        // Adds extendedTime to the clock and the matching share to the bar, then disables its own
        // button so the helper is spent.
        timeLeft += extendedTime;
        timerBar.fillAmount += extendedTime / timer;
        ComodinTimer.interactable = false;
    }

    public void AnswerBomb()
    {
        ComodinBomb.interactable = false;

        //---Buscamos de forma aleatoria entre alguna de las respuestas incorrectas una para eliminar
        List<int> buttonId = new List<int>(wrongAnswers.Length);

        // Only non-null entries are candidates, and ChargeQuestion leaves the correct answer's
        // slot null, so the pick is one of the current question's wrong answers.
        for (int i = 0; i < wrongAnswers.Length; ++i)
        {
            if (wrongAnswers[i] != null)
            {
                buttonId.Add(i);
            }
        }

        if (buttonId.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so choice is one of the
            // collected indices. With three wrong answers, each has a one-in-three chance.
            int choice = buttonId[UnityEngine.Random.Range(0, buttonId.Count)];
            wrongAnswers[choice].interactable = false;
        }
    }

    public void ActivePistaTip()
    {
        // Clearing the selection keeps the tip button from staying selected after the click.
        StartCoroutine(ChargeTip());
        EventSystem.current.SetSelectedGameObject(null);
    }

    IEnumerator ChargeTip()
    {

        Debug.Log(pistaTipUrl);
        // pistaTipUrl holds the tip field of the question on screen, so the fetched tip matches
        // the current question.
        WWW www = new WWW(SimpleProxy + pistaTipUrl);

        yield return www;

        Debug.Log(www.text);

        string texto = www.text;
        // The response holds HTML escaped as in a JSON string: slashes appear as \/ and line
        // breaks as the two characters \n. The patterns and replacements below account for both.
        texto = Regex.Replace(texto, @"&nbsp;", " ");
        // Entity names are replaced without their trailing semicolon, and the leftover "á;" forms
        // are collapsed below, so this order matters. For example "&aacute;" becomes "á;" and then
        // "á".
        texto = texto.Replace("&aacute", "á");
        texto = texto.Replace("&eacute", "é");
        texto = texto.Replace("&iacute", "í");
        texto = texto.Replace("&Iacute;", "í");
        texto = texto.Replace("&oacute", "ó");
        texto = texto.Replace("&uacute", "ú");
        texto = texto.Replace("á;", "á");
        texto = texto.Replace("é;", "é");
        texto = texto.Replace("í;", "í");
        texto = texto.Replace("ó;", "ó");
        texto = texto.Replace("ú;", "ú");
        texto = texto.Replace(@"\u00fc", "ü");
        texto = texto.Replace(@"\u00e1", "á");
        texto = texto.Replace(@"\u00e9", "é");
        texto = texto.Replace(@"\u00c9", "é");
        texto = texto.Replace(@"\u00ed", "í");
        texto = texto.Replace(@"\u00cd", "í");
        texto = texto.Replace(@"\u00f3", "ó");
        texto = texto.Replace(@"\u00fa", "ú");
        texto = texto.Replace(@"\u00da", "ú");
        texto = texto.Replace(@"\u00f1", "ñ");
        texto = texto.Replace(@"\u201c", "'");
        texto = texto.Replace(@"\u201d", "'");
        texto = texto.Replace("&ntilde", "ñ");
        texto = texto.Replace("ñ;", "ñ");
        texto = texto.Replace(@"\u20ac", "€");
        // List items become a marker of plain letters around a bullet. The marker survives the tag
        // stripping below and is then turned into <b>•</b>, bold rich-text markup for the Text
        // component.
        texto = texto.Replace("<li>", "   X-X•Y-Y");
        //Nombre Pista
        Match match1 = Regex.Match(texto, @"<!-- NOMBRE(.*)<\\/h1>");
        match1 = Regex.Match(match1.Value, @"<h1>(.*)<span");
        string t1 = Regex.Replace(match1.Groups[1].Value, @"<br>", "\n");
        // <br> is turned into a line break before the remaining tags are stripped; otherwise it
        // would be removed with them.
        t1 = Regex.Replace(t1, @"<[^>]*>", string.Empty);

        t1 = t1.Replace("X-X", "<b>");
        t1 = t1.Replace("Y-Y", "</b>");
        // Escape sequences are undone only after extraction, so the patterns above still see the
        // escaped forms.
        t1 = t1.Replace(@"\/", "/");
        t1 = t1.Replace(@"\n", "\n");
        t1 = t1.Replace(@"\r", "\n");



        //Introduccion

        Match match2 = Regex.Match(texto, @"<!-- INTRODUCCION(.*)<!--LIMPIAR");
        match2 = Regex.Match(match2.Value, @"texto['""]>(.*)<\\/div>");
        string t2 = Regex.Replace(match2.Groups[1].Value, @"<br>", "\n");
        t2 = Regex.Replace(t2, @"<[^>]*>", string.Empty);

        t2 = t2.Replace("X-X", "<b>");
        t2 = t2.Replace("Y-Y", "</b>");
        t2 = t2.Replace(@"\/", "/");
        t2 = t2.Replace(@"\n", "\n");
        t2 = t2.Replace(@"\r", "\n");
        // Tabs become spaces and escaped double quotes become plain quotes; these two steps apply
        // only to this part.
        t2 = t2.Replace("\t", " ");
        t2 = t2.Replace(@"\""", "\"");

        Debug.Log("T1 :" + t1);
        Debug.Log("T2 :" + t2);

        NombrePista.text = t1;
        Desarrollo.text = t2;

        popUpPista.SetActive(true);
        // Resets the scroll position, so a tip opened after another one doesn't keep the previous
        // position.
        myScrollbar.value = 1;

    }

    public void DesactivePopUpPista()
    {
        popUpPista.SetActive(false);
    }

    public void ActivePopUp(Boolean timeFinish)
    {
        // Ends the round for both outcomes: it stores the score, shows the popup and, for a
        // logged-in user, starts insert.Departure with the final points.
        PlayerPrefs.SetInt("puntos", points);
        popUp.SetActive(true);
        if(LoginManager.isLogin){
            // Confirmar envío de respuestas si somos usuario
            StartCoroutine(insert.Departure(points));
        }

        // Both branches stop the clock by clearing partidaConTiempoActive, which also keeps Update
        // from calling this again; only the title differs.
        if (timeFinish)
        {
            partidaConTiempoActive = false;
            PlayerPrefs.SetInt("puntos", points);
            popUpTitle.text = "Lo sentimos, el tiempo se ha acabado.";
            popUpContent.text = "Tu puntuación ha sido de :  " + points + " puntos.";
        }
        else
        {
            partidaConTiempoActive = false;
            PlayerPrefs.SetInt("puntos", points);
            popUpTitle.text = "¡¡Enhorabuena!!";
            popUpContent.text = "Tu puntuación ha sido de :  " + points + " puntos.";
        }
    }

    public void DesactivePopUp()
    {
        popUp.SetActive(false);
        // Closing the end popup leaves the round through manager.Menu.
        manager.Menu();
    }

    /// <summary>
    /// The four Validate methods differ only in which marker they show. The pressed answer's label
    /// is compared with rightAnswer, so an answer counts as right whenever its text equals the
    /// correct description. Either path then loads the next question through SumaPuntos or
    /// RestaPuntos.
    /// </summary>
    public void ValidateAnswerOne(Text answer)
    { 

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
        }
        else
        {
 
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
        }
        else
        {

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
        }
        else
        {

            RestaPuntos();

            failballFour.SetActive(true);

        }
    }

    void SumaPuntos()
    {
        // puntos collects what this answer alone earned, base plus bonuses, and is stored as this
        // attempt's entry in insert.List_Answer_points.
        int puntos=0;

        feedback.text = "¡¡Correcto!! ";
        audio.clip = audioArray[0];
        audio.Play();
        bonusFeedBack.SetActive(true);
        bonusFeedBack.GetComponent<Image>().sprite = acierto;

        // A right answer breaks the run of misses.
        auditor = 0;
        aciertos++;
        aciertosText.text = aciertos.ToString();
        points += 100;
        puntos += 100;
        pointsText.text = points.ToString();

        // Quick-answer bonus: the window is 10 seconds from when the question was loaded, and it
        // only counts in a timed round.
        if (thunderAnswerTimer >= 0 && partidaConTiempoActive == true)
        {
            timeLeft += 3;
            timerBar.fillAmount += 3 / timer;
            Debug.Log("¡¡Respuesta relámpago, +3 segundos!! ");
            feedback.text = "¡¡Respuesta relámpago, +3 segundos!! ";
            bonusFeedBack.GetComponent<Image>().sprite = thunderAnswer;
            audio.clip = audioArray[1];
            audio.Play();
        }
        consecutive += 1;

        // Fires only when the run is exactly 3. Later blocks overwrite the feedback text, sprite
        // and clip, so when several bonuses match, the last one is what the player sees and hears.
        if (consecutive == 3 && partidaConTiempoActive == true)
        {
            timeLeft += 10;
            timerBar.fillAmount += 10 / timer;
            Debug.Log("¡¡3 consecutivos!!, +10 segundos!! ");
            feedback.text = "¡¡3 consecutivos, +10 segundos!! ";
            bonusFeedBack.GetComponent<Image>().sprite = veniVidiVinci;
            audio.clip = audioArray[2];
            audio.Play();

        }
        // Runs of 5, 10, 15 and 20 each add 50 points; a run of 25 matches none of these.
        if (consecutive == 5 || consecutive == 10 || consecutive == 15 || consecutive == 20)
        {
            points += 50;
            puntos += 50;
            pointsText.text = points.ToString();
            Debug.Log("¡¡5 consecutivos, +50 puntos!! ");
            feedback.text = "¡¡5 consecutivos, +50 puntos!! ";
            bonusFeedBack.GetComponent<Image>().sprite = fiveRightconsecutive;
            audio.clip = audioArray[3];
            audio.Play();
        }

        // Only when every question has been answered right and the run is exactly 25. With n = 25
        // and no miss, the last answer earns 100 + 100 = 200 points. The round then ends in
        // ChargeQuestion because aciertos equals n.
        if (aciertos == n && consecutive == 25)
        {
          
            points += 100;
            puntos += 100;
            pointsText.text = points.ToString();
            Debug.Log("25 consecutivos, +100 puntos extra!! ");
            feedback.text = "¡¡25 consecutivos, +100 puntos extra!! ";
            consecutive = 0;
            bonusFeedBack.SetActive(true);
            bonusFeedBack.GetComponent<Image>().sprite = acierto;
            audio.clip = audioArray[3];
            audio.Play();

        }

        if (wrong_Questions_Active == true)
        {

            Debug.Log(List_Wrong_Questions[wrong_QuestionsCount - 1]);
            // questionCount - 1 is the slot of the attempt just answered, because ChargeQuestion
            // advanced questionCount when it loaded that question.
            insert.List_Answer_points[questionCount - 1] = puntos;

            // wrong_QuestionsCount was also advanced at load time, so this removes the entry just
            // answered correctly and it is not offered again, and steps the index back onto the
            // entry that moves into its slot.
            List_Wrong_Questions.RemoveAt(wrong_QuestionsCount - 1);
            wrong_QuestionsCount--;
        }
        else
        {
            insert.List_Answer_points[questionCount - 1] = puntos;
        }

        // Loads the next question after the waitTime pause, or ends the round once aciertos has
        // reached n.
        StartCoroutine(ChargeQuestion());

    }
    void RestaPuntos()
    {
        

        // In the repeat phase, a miss leaves the entry in List_Wrong_Questions, so the question
        // comes back in a later cycle.
        if (wrong_Questions_Active == true)
        {
            Debug.Log(" 2º Error... en pregunta mal respondida " + List_Wrong_Questions[wrong_QuestionsCount - 1] + " / n   Pasamos a la siguiente ... ");
        }
        else
        {

            // First pass: records the missed question's index at position errores, read before the
            // increment below, so misses fill the list from its start in order.
            List_Wrong_Questions[errores] = questionCount - 1;
            Debug.Log(" Pregunta " + List_Wrong_Questions[errores].ToString() + " / n-1 mal respondida. Añadida a Lista de mal respondidas ");
        }  

        feedback.text = "Error... ";
        bonusFeedBack.SetActive(true);
        bonusFeedBack.GetComponent<Image>().sprite = wrong;
        audio.clip = audioArray[4];
        audio.Play();

        errores++;
        erroresText.text = errores.ToString();
        consecutive = 0;

        // The penalty is 40 points, but the score never drops below 0. For example, with 30 points
        // the score becomes 0 and this answer records -30.
        if (points >= 40)

        {
            points -= 40;

            insert.List_Answer_points[questionCount - 1] = -40;

        }

        else if (points < 40 && points != 0)

        {
            insert.List_Answer_points[questionCount - 1] = -points;

            points = 0;
        }

        else if (points == 0)
        {
            points = 0;
            insert.List_Answer_points[questionCount - 1] = 0;
        }

        pointsText.text = points.ToString();

        // Three misses in a row take 10 seconds off the clock and the bar, without checking
        // partidaConTiempoActive. The run then restarts, so the next penalty needs three more
        // misses.
        auditor += 1;

        if (auditor == 3)

        {
            auditor = 0;
            timeLeft -= 10;
            timerBar.fillAmount -= 10 / timer;
            Debug.Log("3 Fallos consecutivos, -10 segundos... ");
            feedback.text = "3 Fallos consecutivos, -10 segundos... ";
            bonusFeedBack.GetComponent<Image>().sprite = auditorSprite;
            audio.clip = audioArray[5];
            audio.Play();
        }

        // Each miss inserts one more slot at questionCount, the index the next load writes its id
        // into. The lists thus grow by one for every extra attempt a miss leads to, and entries
        // after that index move one place back.
        insert.List_Answer_ID.Insert(questionCount, "0");
        insert.List_Answer_points.Insert(questionCount, 0);

        StartCoroutine(ChargeQuestion());
    }


    IEnumerator ChargeQuestion()
    {

        // Called after every answer. It first checks for the end of the round. Once n loads have
        // happened, it picks the next missed question; otherwise, after the pause and the one-time
        // download, it loads the next unseen question.
        if (aciertos == n)

        {
            ActivePopUp(false);
            yield break;
        }
        else if (questionCount >= n && aciertos < n)

        {

            // A zero entry past the start, or the list's end when every question was missed, is read
            // as the end of the recorded misses, and the retry cycle wraps back to the first one.
            if (wrong_QuestionsCount > 0 && (wrong_QuestionsCount == List_Wrong_Questions.Count || List_Wrong_Questions[wrong_QuestionsCount] == 0))
            {
                wrong_QuestionsCount = 0;
                Debug.Log("Hemos agotado las preguntas mal respondidas sin responderlas bien, volvemos a la primera de la lista de mal respondidas +++++++++++++++++++++++++++++++++++++++++++++++++++++");
            }

            if (wrong_Questions_Active == false)
            {
                Debug.Log(" Ahora vamos cargar preguntas mal respondidas ------------------------------------------------------------------------- ");
            }

            // Setting the flag here also makes the first-pass block at the end skip, so each call
            // loads only one question.
            wrong_Questions_Active = true;

            // The question shown is the one whose index sits at position wrong_QuestionsCount in
            // the missed list. Its id goes into attempt slot questionCount, as in the first pass.
            question.text = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["description"];

            pistaTipUrl = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["tip"];

            questionId = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["id"];
            insert.List_Answer_ID[questionCount] = questionId;
            questionCount++;

            // While the bomb is unused, wrongAnswers is cleared because the correct answer's slot
            // is not written below. Without this, that slot would keep a button from the previous
            // question, and the bomb could disable the right answer.
            if (ComodinBomb.interactable)
            {

                for (int i = 0; i < wrongAnswers.Length; i++)
                    wrongAnswers[i] = null;
            }

            EventSystem.current.SetSelectedGameObject(null);

            answerOne.text = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][0]["description"];

            // Re-enables a button the bomb disabled on an earlier question.
            if (answerOneButton.interactable == false)
            {
                answerOneButton.interactable = true;
            }
            answerOneCorrect = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][0]["correct"];

            // The server marks the right answer with the string "1". If more than one answer
            // carries it, the last one checked sets rightAnswer; if none does, rightAnswer keeps
            // the previous question's text.
            if (answerOneCorrect == "1")
            {
                rightAnswer = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][0]["description"];

            }
            else
            {

                wrongAnswers[0] = answerOneButton;

            }

            answerTwo.text = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][1]["description"];

            if (answerTwoButton.interactable == false)
            {
                answerTwoButton.interactable = true;
            }

            answerTwoCorrect = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][1]["correct"];

            if (answerTwoCorrect == "1")
            {
                rightAnswer = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][1]["description"];

            }
            else
            {
                wrongAnswers[1] = answerTwoButton;

            }

            answerThree.text = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][2]["description"];

            if (answerThreeButton.interactable == false)
            {
                answerThreeButton.interactable = true;
            }
            answerThreeCorrect = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][2]["correct"];

            if (answerThreeCorrect == "1")
            {
                rightAnswer = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][2]["description"];

            }
            else
            {
                wrongAnswers[2] = answerThreeButton;

            }

            answerFour.text = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][3]["description"];

            if (answerFourButton.interactable == false)
            {
                answerFourButton.interactable = true;
            }
            answerFourCorrect = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][3]["correct"];

            if (answerFourCorrect == "1")
            {

                rightAnswer = N["val"]["questions"][List_Wrong_Questions[wrong_QuestionsCount]]["answers"][3]["description"];

            }
            else
            {

                wrongAnswers[3] = answerFourButton;

            }

            Debug.Log(" Cargada pregunta mal respondida " + List_Wrong_Questions[wrong_QuestionsCount] + " / 25 ");
            // Advanced after loading, so SumaPuntos and RestaPuntos reach the question on screen
            // at wrong_QuestionsCount - 1.
            wrong_QuestionsCount++;

            thunderAnswerTimer = 10;

        }

        // After an answer, this locks all four buttons for waitTime so a second tap can't score
        // the same question again. It then clears the right and wrong markers and the feedback
        // banner. In the repeat phase, the next question is already shown during this pause.
        if (questionCount > 0)

        {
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

        // Runs only on the first call. It builds the query from t, n and rankingId, joining the
        // pairs in the order the dictionary enumerates them. It appends the MD5 digest of that
        // path plus secret as the h parameter and parses the reply into N. For example, with n =
        // 25 and an id of 7, the hashed text is apiFunction + "?t=1&n=25&id=7" followed by secret.
        if (questionsLoaded == false)

        {
          
            var parameters = new Dictionary<string, string> { { "t", t.ToString() }, { "n", n.ToString() }, { "id", rankingId } };
            string[] pairs = new string[parameters.Count];
            int i = 0;
            foreach (KeyValuePair<string, string> kvp in parameters)
            {
                pairs[i] = kvp.Key + "=" + kvp.Value;
                ++i;
            }

            string cleanURL = apiFunction + "?" + string.Join("&", pairs);
            string hash = Utils.Utils.Md5Sum(cleanURL + secret);

            Debug.Log(server + cleanURL + "&h=" + hash);

            WWW www = new WWW(server + cleanURL + "&h=" + hash);
            yield return www;

            Debug.Log(www.text);

            N = JSONNode.Parse(www.text);

            Debug.Log(N["ok"]);
            questionsLoaded = true;

        }

        // First pass: questionCount indexes the question set directly, so questions appear in the
        // order the server returned them.
        if (wrong_Questions_Active == false)
        {
            question.text = N["val"]["questions"][questionCount]["description"];

            pistaTipUrl = N["val"]["questions"][questionCount]["tip"];

            questionId = N["val"]["questions"][questionCount]["id"];
            insert.List_Answer_ID[questionCount] = questionId;

            // Same reset of wrongAnswers as in the repeat branch, for the same reason.
            if (ComodinBomb.interactable)
            {

                for (int i = 0; i < wrongAnswers.Length; i++)
                    wrongAnswers[i] = null;
            }

            EventSystem.current.SetSelectedGameObject(null);

            answerOne.text = N["val"]["questions"][questionCount]["answers"][0]["description"];

            if (answerOneButton.interactable == false)
            {
                answerOneButton.interactable = true;
            }
            answerOneCorrect = N["val"]["questions"][questionCount]["answers"][0]["correct"];

            if (answerOneCorrect == "1")
            {
                rightAnswer = N["val"]["questions"][questionCount]["answers"][0]["description"];

            }
            else
            {

                wrongAnswers[0] = answerOneButton;

            }

            answerTwo.text = N["val"]["questions"][questionCount]["answers"][1]["description"];

            if (answerTwoButton.interactable == false)
            {
                answerTwoButton.interactable = true;
            }

            answerTwoCorrect = N["val"]["questions"][questionCount]["answers"][1]["correct"];

            if (answerTwoCorrect == "1")
            {
                rightAnswer = N["val"]["questions"][questionCount]["answers"][1]["description"];

            }
            else
            {
                wrongAnswers[1] = answerTwoButton;

            }

            answerThree.text = N["val"]["questions"][questionCount]["answers"][2]["description"];

            if (answerThreeButton.interactable == false)
            {
                answerThreeButton.interactable = true;
            }
            answerThreeCorrect = N["val"]["questions"][questionCount]["answers"][2]["correct"];

            if (answerThreeCorrect == "1")
            {
                rightAnswer = N["val"]["questions"][questionCount]["answers"][2]["description"];

            }
            else
            {
                wrongAnswers[2] = answerThreeButton;

            }

            answerFour.text = N["val"]["questions"][questionCount]["answers"][3]["description"];

            if (answerFourButton.interactable == false)
            {
                answerFourButton.interactable = true;
            }
            answerFourCorrect = N["val"]["questions"][questionCount]["answers"][3]["correct"];

            if (answerFourCorrect == "1")
            {

                rightAnswer = N["val"]["questions"][questionCount]["answers"][3]["description"];

            }
            else
            {

                wrongAnswers[3] = answerFourButton;

            }

            Debug.Log(" Cargada pregunta " + questionCount + " / n - 1 ");
            // Advanced after loading, so the answer handlers write this question's points at
            // questionCount - 1.
            questionCount++;

            // Opens a fresh 10-second quick-answer window for the question just shown.
            thunderAnswerTimer = 10;

        }

    }

    public void SetAvatar()
    {
        // Maps the Avatar preference values "0" to "5" onto the six sprites. Any other value,
        // including the empty string GetString returns for a missing key, leaves the image's
        // sprite unchanged.
        switch (PlayerPrefs.GetString("Avatar"))
        {
            case ("0"):
                {
                    usuario.sprite = chica_coleta;
                    break;
                }
            case ("1"):
                {
                    usuario.sprite = chica_pelo_corto;
                    break;
                }
            case ("2"):
                {
                    usuario.sprite = chica_pelo_largo;
                    break;
                }
            case ("3"):
                {
                    usuario.sprite = chico_pelo_corto;
                    break;
                }
            case ("4"):
                {
                    usuario.sprite = chico_pelo_pincho;
                    break;
                }
            case ("5"):
                {
                    usuario.sprite = chico_pelo_repeinao;
                    break;
                }
        }

    }
}
