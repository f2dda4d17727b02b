/*
 * Loads a logged-in player's profile from a web API and shows it in the UI. Start launches the
 * ChargeUser coroutine only when LoginManager.isLogin is set. The coroutine builds a signed query,
 * waits for the response, parses it as JSON and then fills in points, per-category stats, the
 * level text and the avatar accessories. ActivePopUp and DesactivePopUp switch the avatar and
 * password pop-ups, and ActivePopUp opens one only while the other is closed.
 */
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using Utils;

public class ProfileManager : MonoBehaviour
{
  //Aqui se guardaran todos los datos del jugador
    string uid;
    public string p;
    string h;
    public GameObject popUpAvatar;
    public GameObject popUpPass;
    public GameObject gafas_negras;
    public GameObject corbata;
    public GameObject birrete;
    public GameObject gafas_rojas;
    public Text puntos_text;
    public Text games_text;
    public Text tequedan_text;
    public Text nivel;
    int puntos;

    [Header("Economía familiar")]
	public Image EF_image;
	public Text EF_points;
	public Text EF_rightQuestions;
	public Text EF_totalQuestions;

    [Header("Finanzas personales")]
	public Image FP_image;
	public Text FP_points;
	public Text FP_rightQuestions;
	public Text FP_totalQuestions;

    [Header("Fundamentos del mercado")]
	public Image FM_image;
	public Text FM_points;
	public Text FM_rightQuestions;
	public Text FM_totalQuestions;

    [Header("Instituciones nacionales")]
	public Image IN_image;
	public Text IN_points;
	public Text IN_rightQuestions;
	public Text IN_totalQuestions;

    [Header("Economía y finanzas internacionales")]
	public Image EI_image;
	public Text EI_points;
	public Text EI_rightQuestions;
	public Text EI_totalQuestions;

    /// <summary>
    /// The request URL is server plus apiFunction plus the query, but only apiFunction and the
    /// query go into the hash, not server.
    /// </summary>
    public string server = "http://www.retoserver.example";
    public string apiFunction = "/retofxm/api/user_points.php";
	/// <summary>
	/// Appended to the path and query before hashing and never sent on its own, so the server needs
	/// the same value to check h.
	/// </summary>
	string secret = "YOUR_API_SECRET";
    int t = 1;
   

    void Start()
    {
        //Cogemos los datos del juagdor si esta registrado
        if (LoginManager.isLogin)
        {
            StartCoroutine(ChargeUser());
        }
    }

    //Funcion que se encarga de coger los datos del jugador
    IEnumerator ChargeUser()
    {
        // Sends t, the stored PlayerPrefs "UserId" as uid, and ranking fixed at 1.
        Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("t", t.ToString());
		parameters.Add("uid", PlayerPrefs.GetString ("UserId"));
		parameters.Add("ranking",1.ToString());

		// Turns each entry into "key=value" and joins them with "&", so with t=1 the query begins
		// "?t=1&uid=".
		string[] pairs = new string[parameters.Count];
		int i = 0;
		foreach (KeyValuePair<string, string> kvp in parameters)
		{
			pairs[i] = kvp.Key + '=' + kvp.Value;
			i++;
		}
		string cleanURL = apiFunction + '?' + string.Join("&", pairs);
        // The MD5 covers the path and query exactly as joined plus the secret, and goes out as h.
        // Renaming a parameter, changing a value or changing the path changes the hash, and the
        // server must build the same string to match it.
        string hash = Utils.Utils.Md5Sum(cleanURL + secret);
       
        Debug.Log(server + cleanURL + "&h=" + hash);

        WWW www = new WWW(server + cleanURL + "&h=" + hash);

        yield return www;
        //En el Texto guardaremos todos los datos que cogemos del serfvidor
        Debug.Log(www.text);
        JSONNode N = JSONNode.Parse(www.text);
        Debug.Log(N["ok"]);
        puntos_text.text = N["val"]["points"];
        // int.Parse throws if points is not an integer, which ends the coroutine before any
        // category, level or accessory is set.
        puntos = int.Parse(N["val"]["points"]);
        //Si estan todas acertadas (y hay alguna) se resalta la categoria
        if (N["val"]["categories"]["EF"][0].Value == N["val"]["categories"]["EF"][1].Value && N["val"]["categories"]["EF"][1].Value != "0")
        {
            EF_image.color = new Color(255, 255, 255, 255);
        }
        if (N["val"]["categories"]["FP"][0].Value == N["val"]["categories"]["FP"][1].Value && N["val"]["categories"]["FP"][1].Value != "0")
        {
            FP_image.color = new Color(255, 255, 255, 255);
        }
        if (N["val"]["categories"]["FM"][0].Value == N["val"]["categories"]["FM"][1].Value && N["val"]["categories"]["FM"][1].Value != "0")
        {
            FM_image.color = new Color(255, 255, 255, 255);
        }
        if (N["val"]["categories"]["IN"][0].Value == N["val"]["categories"]["IN"][1].Value && N["val"]["categories"]["IN"][1].Value != "0")
        {
            IN_image.color = new Color(255, 255, 255, 255);
        }
        if (N["val"]["categories"]["EI"][0].Value == N["val"]["categories"]["EI"][1].Value && N["val"]["categories"]["EI"][1].Value != "0")
        {
            EI_image.color = new Color(255, 255, 255, 255);
        }
        
        // The games count and the per-category texts are written only in the scene named "Perfil".
        // Highlights, points and level are set in every scene.
        if (Application.loadedLevelName == "Perfil")
        {
            games_text.text = N["val"]["games"];
            EF_rightQuestions.text = N["val"]["categories"]["EF"][0];
            EF_totalQuestions.text = N["val"]["categories"]["EF"][1];
            EF_points.text = N["val"]["categories"]["EF"][2];
            FP_rightQuestions.text = N["val"]["categories"]["FP"][0];
            FP_totalQuestions.text = N["val"]["categories"]["FP"][1];
            FP_points.text = N["val"]["categories"]["FP"][2];
            FM_rightQuestions.text = N["val"]["categories"]["FM"][0];
            FM_totalQuestions.text = N["val"]["categories"]["FM"][1];
            FM_points.text = N["val"]["categories"]["FM"][2];
            IN_rightQuestions.text = N["val"]["categories"]["IN"][0];
            IN_totalQuestions.text = N["val"]["categories"]["IN"][1];
            IN_points.text = N["val"]["categories"]["IN"][2];
            EI_rightQuestions.text = N["val"]["categories"]["EI"][0];
            EI_totalQuestions.text = N["val"]["categories"]["EI"][1];
            EI_points.text = N["val"]["categories"]["EI"][2];
        }
        //Cuando el jugador este registrado se le ponen avatares y se le asigana un nivel dependiendo de los puntos que tenga
        if (puntos < 1000)
        {
            nivel.text = "Principiante";
            tequedan_text.text = "¡Te quedan " + (1000 - puntos) + " puntos para llegar al nivel Aprendiz! ";
        }
        if (puntos > 999)
        {
            nivel.text = "Aprendiz";
            tequedan_text.text = "¡Te quedan " + (2000 - puntos) + " puntos para llegar al nivel Especialista! ";
            gafas_negras.SetActive(true);
        }
        if (puntos > 1999)
        {
            nivel.text = "Especialista";
            tequedan_text.text = "¡Te quedan " + (3000 - puntos) + " puntos para llegar al nivel Experto! ";
            gafas_negras.SetActive(true);
            corbata.SetActive(true);
        }
        if (puntos > 2999)
        {
            nivel.text = "Experto";
            tequedan_text.text = "¡Te quedan " + (4000 - puntos) + " puntos para llegar al nivel Maestro! ";
            gafas_negras.SetActive(true);
            corbata.SetActive(true);
            birrete.SetActive(true);
        }
        // From 4000 points on, the remaining-points message is replaced, so no negative remainder
        // is shown.
        if (puntos > 3999)
        {
            tequedan_text.text = "¡Has conseguido llegar al nivel Maestro! ";
            nivel.text = "Maestro";
            gafas_negras.SetActive(true);
            corbata.SetActive(true);
            birrete.SetActive(true);
            gafas_rojas.SetActive(true);
        }
    }
    //Funcion que activa el popUp para cambiar la imagen de perfil o la contraseña
    public void ActivePopUp(string buttonName)
    {
        if (LoginManager.isLogin)
        {
            if (buttonName == "Avatar")
            {
                // The avatar pop-up opens only while the password pop-up is closed, and the branch
                // below does the reverse.
                if( popUpPass.activeSelf == false)
                {
                    popUpAvatar.SetActive(true);
                }
            }
            else if (buttonName == "Pass")
            {
                if (popUpAvatar.activeSelf == false)
                {
                    popUpPass.SetActive(true);
                }
            }
        }
        // Clears the UI selection whether or not the player is logged in, so the pressed button
        // does not stay selected.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
    }

    //Funcion que desactiva los popUps
    public void DesactivePopUp()
    {
        // Closes both pop-ups no matter which one was open.
        popUpAvatar.SetActive(false);
        popUpPass.SetActive(false);
    }
}
