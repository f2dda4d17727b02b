// Stand-in for the Unity engine, which is not rebuilt here: only the members that the game's
// scripts call, plus PlayerLoop, the engine's part that runs Awake, Start, Update and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class Object
	{
		public string name;
	}

	public class Sprite : Object { }

	public class AudioClip : Object { }

	public class GameObject : Object
	{
		readonly List<Component> components = new List<Component>();

		public GameObject(string name) { this.name = name; }

		public bool activeSelf { get; private set; } = true;

		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		// As the engine does, the components that the type requires come first.
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour b) PlayerLoop.behaviours.Add(b);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		Component GetComponent(Type type) { return components.Find(type.IsInstanceOfType); }
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public void StartCoroutine(IEnumerator routine)
		{
			PlayerLoop.Routine r = new PlayerLoop.Routine { body = routine };
			PlayerLoop.routines.Add(r);
			PlayerLoop.Step(r);
		}
	}

	/// <summary>
	/// The engine's frame loop. A frame calls Awake of every behaviour not yet started, then their
	/// Start, then Update of each enabled behaviour on an active object, then each coroutine whose
	/// wait is over. An exception is logged and ends only that call or coroutine.
	/// </summary>
	public static class PlayerLoop
	{
		internal class Routine { public IEnumerator body; public double until; public int frame; }

		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Routine> routines = new List<Routine>();
		static double clock;
		static int frame;

		public static void RunFrame(float deltaTime)
		{
			frame++;
			clock += deltaTime;
			Time.deltaTime = deltaTime;
			List<MonoBehaviour> fresh = behaviours.FindAll(b => !b.started);
			foreach (MonoBehaviour b in fresh) Call(b, "Awake");
			foreach (MonoBehaviour b in fresh) { b.started = true; Call(b, "Start"); }
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.enabled && b.gameObject.activeSelf) Call(b, "Update");
			foreach (Routine r in routines.ToArray())
				if (Ready(r)) Step(r);
		}

		/// <summary>Empties the scene and the engine's saved state, as a fresh start of the game.</summary>
		public static void Reset()
		{
			behaviours.Clear();
			routines.Clear();
			clock = 0;
			frame = 0;
			Time.deltaTime = 0;
			PlayerPrefs.values.Clear();
			EventSystems.EventSystem.current = new EventSystems.EventSystem();
			Application.loadedLevelName = string.Empty;
		}

		static void Call(MonoBehaviour b, string method)
		{
			MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m == null) return;
			try { m.Invoke(b, null); }
			catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
		}

		static bool Ready(Routine r)
		{
			switch (r.body.Current)
			{
				case WaitForSeconds _: return clock >= r.until;
				// The frame waits for the request, so it is done by the next frame.
				case WWW www: www.Wait(); return true;
				default: return frame > r.frame;
			}
		}

		internal static void Step(Routine r)
		{
			bool more;
			try { more = r.body.MoveNext(); }
			catch (Exception e) { Debug.Log(e); more = false; }
			if (!more) { routines.Remove(r); return; }
			r.frame = frame;
			if (r.body.Current is WaitForSeconds w) r.until = clock + w.seconds;
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>A real HTTP GET of its URL; text is the body, empty when the request fails.</summary>
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<string> request;

		public WWW(string url) { request = client.GetStringAsync(url); }

		internal void Wait()
		{
			try { request.Wait(); } catch (AggregateException) { }
		}

		public string text { get { return request.IsCompletedSuccessfully ? request.Result : string.Empty; } }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public readonly Type type;

		public RequireComponent(Type type) { this.type = type; }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;

		public void Play() { }
	}

	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public static string GetString(string key) { return values.TryGetValue(key, out string v) ? v : string.Empty; }

		public static void SetString(string key, string value) { values[key] = value; }

		public static int GetInt(string key) { return int.TryParse(GetString(key), out int v) ? v : 0; }

		public static void SetInt(string key, int value) { values[key] = value.ToString(); }
	}

	public static class Debug
	{
		// Standard error, so that a host's screen on standard output stays readable.
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Mathf
	{
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();

		public static int Range(int min, int max) { return random.Next(min, max); }
	}

	public static class Application
	{
		public static string loadedLevelName = string.Empty;
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Application.loadedLevelName = sceneName; }
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem
	{
		public static EventSystem current = new EventSystem();

		public GameObject currentSelectedGameObject { get; private set; }

		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text;
	}

	public class Button : Component
	{
		public bool interactable = true;

		public void Select() { EventSystems.EventSystem.current.SetSelectedGameObject(gameObject); }
	}

	public class Image : Behaviour
	{
		public Color color = new Color(1, 1, 1, 1);
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class Scrollbar : Component
	{
		public float value;
	}
}
