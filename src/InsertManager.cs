using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;

/// <summary>
/// Guarda, por cada respuesta de la partida, el id de la pregunta y los puntos que ganó o perdió,
/// y al acabar envía la partida del jugador registrado al servidor.
/// </summary>
public class InsertManager : MonoBehaviour
{
	public List<string> List_Answer_ID = new List<string>();
	public List<int> List_Answer_points = new List<int>();

	[Header("Variables BBDD")]
	public string server = "http://www.quizserver.example";
	public string apiFunction = "/reto/api/departure.php";
	private string secret = "YOUR_API_SECRET";

	void Start()
	{
		// Un hueco por pregunta; las partidas escriben en ellos por índice e insertan más tras cada fallo.
		for (int i = 0; i < PlayerPrefs.GetInt("num_preguntas_ranking"); i++)
		{
			List_Answer_ID.Add("0");
			List_Answer_points.Add(0);
		}
	}

	public IEnumerator Departure(int points)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("t", 1.ToString());
		parameters.Add("uid", PlayerPrefs.GetString("UserId"));
		parameters.Add("id", PlayerPrefs.GetString("RankingId"));
		parameters.Add("points", points.ToString());
		parameters.Add("questions", string.Join(",", List_Answer_ID));
		parameters.Add("answers", string.Join(",", List_Answer_points));
		string[] pairs = new string[parameters.Count];
		int i = 0;
		foreach (KeyValuePair<string, string> kvp in parameters)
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
	}
}
