// Host example: does the engine's part for one scene of the game. It starts the quiz server
// stand-in, loads the scene with its objects, turns each line of standard input into a click
// and prints the screen after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Stubs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scene
{
	public static readonly Dictionary<string, Type> scripts = new Dictionary<string, Type>
	{
		{ "Partida", typeof(QuestionManager) },
		{ "PartidaRanking", typeof(QuestionsRanking) },
		{ "Perfil", typeof(ProfileManager) },
		{ "Ranking", typeof(RankingManager) },
	};

	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>
	/// Starts the game anew, stores each KEY=VALUE in PlayerPrefs as the menu does (UserId also
	/// signs the player in, as the login screen does) and loads the scene: its script on a
	/// GameObject, every empty public field given an object of its own, and every server address
	/// pointed at server.
	/// </summary>
	public static MonoBehaviour Load(string name, string server, IEnumerable<string> settings)
	{
		PlayerLoop.Reset();
		LoginManager.isLogin = false;
		foreach (string setting in settings)
		{
			string[] pair = setting.Split('=', 2);
			PlayerPrefs.SetString(pair[0], pair[1]);
			LoginManager.isLogin |= pair[0] == "UserId";
		}
		Application.loadedLevelName = name;
		MonoBehaviour script = (MonoBehaviour)new GameObject(name).AddComponent(scripts[name]);
		Wire(script, server);
		return script;
	}

	static void Wire(object target, string server)
	{
		FieldInfo[] fields = target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		foreach (FieldInfo f in fields)
		{
			object value = f.GetValue(target);
			if ((f.Name == "server" || f.Name == "SimpleProxy") && value is string address)
				f.SetValue(target, Regex.Replace(address, "^https?://[^/]+", server));
			else if (value == null && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
				f.SetValue(target, Make(f.FieldType, f.Name, server));
		}
		// audioArray holds six clips; RankingManager's arrays list its boards and backgrounds.
		foreach (FieldInfo f in fields.Where(f => f.FieldType.IsArray && f.GetValue(target) == null))
		{
			Type element = f.FieldType.GetElementType();
			object[] items = f.Name == "audioArray"
				? Enumerable.Range(0, 6).Select(i => Make(element, "audio" + i, server)).ToArray()
				: fields.Where(g => g.FieldType == element && (g.Name.StartsWith("image") || g.Name.StartsWith("fondo"))).Select(g => g.GetValue(target)).ToArray();
			Array array = Array.CreateInstance(element, items.Length);
			Array.Copy(items, array, items.Length);
			f.SetValue(target, array);
		}
	}

	static UnityEngine.Object Make(Type type, string name, string server)
	{
		UnityEngine.Object made;
		if (type == typeof(GameObject))
		{
			GameObject g = new GameObject(name);
			// The scripts hide boton_soynuevo for a signed-in player; the rest start hidden.
			g.SetActive(name == "boton_soynuevo");
			if (name == "bonusFeedBack") g.AddComponent<Image>();
			made = g;
		}
		else if (typeof(Component).IsAssignableFrom(type))
		{
			made = new GameObject(name).AddComponent(type);
			if (type.Assembly == typeof(Manager).Assembly) Wire(made, server);
			// The subject and level managers stay off until their tab opens.
			if (made is CategoryManager || made is NivelManager) ((Behaviour)made).enabled = false;
		}
		else
		{
			made = (UnityEngine.Object)Activator.CreateInstance(type);
		}
		made.name = name;
		return made;
	}

	/// <summary>Runs frames of 0.1 s for that many seconds of game time.</summary>
	public static void Run(float seconds)
	{
		for (int i = 0; i < Math.Round(seconds * 10); i++) PlayerLoop.RunFrame(0.1f);
	}

	/// <summary>
	/// A line of input: "wait S" lets S seconds pass; "METHOD [ARG]" calls that public method of
	/// the script, with ARG the script's Text field of that name, or else ARG itself.
	/// </summary>
	public static void Click(MonoBehaviour script, string line)
	{
		string[] words = line.Trim().Split(' ', 2);
		string word = words.Length > 1 ? words[1] : null;
		if (words[0] == "wait")
		{
			Run(float.Parse(word, CultureInfo.InvariantCulture));
			return;
		}
		MethodInfo method = script.GetType().GetMethod(words[0], BindingFlags.Public | BindingFlags.Instance);
		if (method == null)
		{
			Console.WriteLine("No such method: " + words[0]);
			return;
		}
		try
		{
			object[] args = method.GetParameters().Select(p => p.ParameterType == typeof(Text)
				? script.GetType().GetField(word).GetValue(script)
				: Convert.ChangeType(word, p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
			method.Invoke(script, args);
		}
		catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
		catch (Exception e) { Console.WriteLine("Cannot call " + line.Trim() + ": " + e.Message); }
	}

	/// <summary>The screen: each public Text, GameObject, Button, Image and behaviour field of the script.</summary>
	public static string Screen(MonoBehaviour script)
	{
		StringBuilder s = new StringBuilder("scene: " + Application.loadedLevelName + "\n");
		foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
		{
			switch (f.GetValue(script))
			{
				case Text t: s.AppendLine(f.Name + ": " + t.text?.Replace("\n", "\\n")); break;
				case GameObject g: s.AppendLine(f.Name + ": " + (g.activeSelf ? "on" : "off")); break;
				case Button b: s.AppendLine(f.Name + ": " + (b.interactable ? "interactable" : "not interactable")); break;
				case Image i: s.AppendLine(f.Name + ": " + (i.enabled ? "enabled" : "disabled") + ", fill " + i.fillAmount.ToString("0.000", CultureInfo.InvariantCulture) + ", colour " + i.color + ", sprite " + i.sprite?.name); break;
				case MonoBehaviour m: s.AppendLine(f.Name + ": " + (m.enabled ? "enabled" : "disabled")); break;
			}
		}
		return s.Append("selected: " + EventSystem.current.currentSelectedGameObject?.name).ToString();
	}
}

public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length == 0 || !Scene.scripts.ContainsKey(args[0]))
		{
			Console.Error.WriteLine("usage: dotnet run --project example -- Partida|PartidaRanking|Perfil|Ranking [KEY=VALUE ...] < clicks.txt");
			return 1;
		}
		int port = Scene.FreePort();
		using (QuizServer server = new QuizServer(port))
		{
			MonoBehaviour script = Scene.Load(args[0], "http://127.0.0.1:" + port, args.Skip(1));
			Scene.Run(2);
			Console.WriteLine(Scene.Screen(script));
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim().Length == 0) continue;
				Console.WriteLine();
				Console.WriteLine("> " + line.Trim());
				Scene.Click(script, line);
				Scene.Run(2);
				Console.WriteLine(Scene.Screen(script));
			}
		}
		return 0;
	}
}
