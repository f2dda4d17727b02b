// Stand-in for the game's quiz server, which is not rebuilt here: an HttpListener on a loopback
// port that answers the requests the scripts make, by the file name that ends their path, from
// the data files in data/.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace Stubs
{
	public class QuizServer : IDisposable
	{
		static readonly string data = Path.Combine(AppContext.BaseDirectory, "data");

		public string secret = "YOUR_API_SECRET";
		/// <summary>Players by uid, as in data/users.json.</summary>
		public readonly JsonObject users = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(data, "users.json")));
		/// <summary>Each round submitted to departure.php: uid, id, points, questions, answers.</summary>
		public readonly List<NameValueCollection> departures = new List<NameValueCollection>();
		readonly JsonArray questions = (JsonArray)JsonNode.Parse(File.ReadAllText(Path.Combine(data, "questions.json")));
		readonly HttpListener listener = new HttpListener();

		public QuizServer(int port)
		{
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Listen();
		}

		async void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				byte[] body = Encoding.UTF8.GetBytes(Answer(context.Request.RawUrl));
				context.Response.ContentType = "application/json; charset=utf-8";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		string Answer(string pathAndQuery)
		{
			int q = pathAndQuery.IndexOf('?');
			string file = Path.GetFileName(q < 0 ? pathAndQuery : pathAndQuery.Substring(0, q));
			NameValueCollection query = HttpUtility.ParseQueryString(q < 0 ? string.Empty : pathAndQuery.Substring(q));
			if (file == "ba-simple-proxy.php")
			{
				string page = Path.Combine(data, "tips", Path.GetFileName(query["url"] ?? string.Empty));
				return "{\"contents\":" + PhpJsonString(File.Exists(page) ? File.ReadAllText(page) : string.Empty) + "}";
			}
			int h = pathAndQuery.IndexOf("&h=");
			if (h < 0 || query["h"] != Md5(pathAndQuery.Substring(0, h) + secret)) return "{\"ok\":false}";
			switch (file)
			{
				case "questions.php":
				case "questions_ranking.php":
					int n = int.Parse(query["n"]);
					JsonArray first = new JsonArray(questions.Take(n).Select(e => e.DeepClone()).ToArray());
					return new JsonObject { ["ok"] = true, ["val"] = new JsonObject { ["questions"] = first } }.ToJsonString();
				case "user_points.php":
					JsonNode user = users[query["uid"] ?? string.Empty];
					return user == null ? "{\"ok\":false}" : new JsonObject { ["ok"] = true, ["val"] = user.DeepClone() }.ToJsonString();
				case "departure.php":
					lock (departures) departures.Add(query);
					Console.Error.WriteLine("departure: uid=" + query["uid"] + " id=" + query["id"] + " points=" + query["points"] + " questions=" + query["questions"] + " answers=" + query["answers"]);
					return "{\"ok\":true}";
			}
			return "{\"ok\":false}";
		}

		static string Md5(string text)
		{
			return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
		}

		/// <summary>A string as PHP's json_encode writes it: "/" as "\/" and non-ASCII as "\u00e9".</summary>
		static string PhpJsonString(string text)
		{
			StringBuilder s = new StringBuilder("\"");
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': s.Append("\\\""); break;
					case '\\': s.Append("\\\\"); break;
					case '/': s.Append("\\/"); break;
					case '\n': s.Append("\\n"); break;
					case '\r': s.Append("\\r"); break;
					case '\t': s.Append("\\t"); break;
					default:
						if (c < 0x20 || c > 0x7f) s.Append("\\u").Append(((int)c).ToString("x4"));
						else s.Append(c);
						break;
				}
			}
			return s.Append('"').ToString();
		}

		public void Dispose() { listener.Close(); }
	}
}
