// Stands in for the game server: HTTP REST and the CDN on 127.0.0.1, the real-time TCP protocol beside them.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// Start(port) listens on http://127.0.0.1:port/ (a free port when 0): POST /rest/&lt;endpoint&gt;
	/// with the body payload=&lt;url-encoded JSON&gt;, GET /cdn/&lt;version&gt;/&lt;locale&gt;/&lt;type&gt;/&lt;path&gt;.
	/// The real-time protocol listens on RtsPort. State lives in memory, read from the data folder.
	/// </summary>
	public class Server
	{
		HttpListener listener;
		Thread httpThread;
		RtsServer rts;
		Rest rest;

		public Server(string dataDirectory = null)
		{
			DataDirectory = dataDirectory ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
		}

		public string DataDirectory { get; private set; }
		/// <summary>Root of the server, "http://127.0.0.1:&lt;port&gt;/"; the REST root is Url + "rest/".</summary>
		public string Url { get; private set; }
		public int Port { get; private set; }
		public int RtsPort { get { return rts.Port; } }
		public GameState State { get; private set; }

		public void Start(int port = 0)
		{
			State = new GameState(DataDirectory);
			rts = new RtsServer(State);
			rts.Start();
			Port = port != 0 ? port : FreePort();
			Url = "http://127.0.0.1:" + Port + "/";
			rest = new Rest(this);
			listener = new HttpListener();
			listener.Prefixes.Add(Url);
			listener.Start();
			httpThread = new Thread(Serve);
			httpThread.IsBackground = true;
			httpThread.Name = "GameServer http";
			httpThread.Start();
		}

		public void Stop()
		{
			if (listener != null) {
				listener.Close();
				listener = null;
			}
			if (rts != null) {
				rts.Stop();
			}
		}

		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		void Serve()
		{
			HttpListener l = listener;
			while (l.IsListening) {
				HttpListenerContext context;
				try {
					context = l.GetContext();
				} catch (Exception) {
					break;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			try {
				string path = context.Request.Url.AbsolutePath;
				byte[] body;
				if (path.StartsWith("/rest/")) {
					string text;
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) {
						text = reader.ReadToEnd();
					}
					JsonData reply = rest.Handle(path.Substring("/rest/".Length).Trim('/'), ParsePayload(text), context.Request.Headers["X-SU-XUID"]);
					body = Encoding.UTF8.GetBytes(reply.ToJson());
					response.ContentType = "application/json; charset=utf-8";
				} else if (path.StartsWith("/cdn/")) {
					body = State.Cdn.Archive(path.Substring("/cdn/".Length));
					response.ContentType = "application/octet-stream";
				} else {
					response.StatusCode = 404;
					body = new byte[0];
				}
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body, 0, body.Length);
			} catch (Exception e) {
				Console.Error.WriteLine("GameServer: " + e);
				try {
					response.StatusCode = 500;
				} catch (Exception) {
				}
			} finally {
				response.Close();
			}
		}

		/// <summary>Form body "payload=&lt;url-encoded JSON&gt;"; anything else reads as an empty request.</summary>
		static JsonData ParsePayload(string body)
		{
			foreach (string pair in body.Split('&')) {
				if (pair.StartsWith("payload=")) {
					string json = WebUtility.UrlDecode(pair.Substring("payload=".Length));
					if (json.Trim().Length > 0) {
						// LitJson reads no number past long (a chat cursor of ulong.MaxValue): such numbers are read as strings.
						return JsonMapper.ToObject(System.Text.RegularExpressions.Regex.Replace(json, @"(?<=[:,\[]\s*)\d{19,}(?=\s*[,}\]])", "\"$0\""));
					}
				}
			}
			return JsonMapper.ToObject("{}");
		}
	}
}
