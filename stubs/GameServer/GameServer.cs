// A plain stand-in for the game's online server (scores, shared mazes, version file), not the real one.
// A minimal HTTP/1.1 server on 127.0.0.1. The game reaches it as an HTTP proxy (http_proxy), so requests
// come in absolute form ("GET http://www.studio.example/versions/wtd.txt HTTP/1.1"); origin-form paths
// ("POST /wtd/server.php HTTP/1.1") are taken too. The host is not looked at, only the path's last part:
//   .../wtd.txt      the version file of the data folder (404 when there is none)
//   .../server.php   the score script: fields from the query and the urlencoded body, by "action"
// Every answer has Content-Length and Connection: close.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class GameServer
{
	public const string ScriptName = "server.php";

	static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

	readonly GameData data;
	TcpListener listener;
	Thread acceptThread;

	public GameServer(string dataDir)
	{
		data = new GameData(dataDir);
	}

	public int Port { get; private set; }

	/// <summary>Listens on 127.0.0.1:port (0 = a free port) and returns the port.</summary>
	public int Start(int port)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		acceptThread = new Thread(AcceptLoop);
		acceptThread.IsBackground = true;
		acceptThread.Name = "GameServer " + Port;
		acceptThread.Start();
		return Port;
	}

	public void Stop()
	{
		if (listener == null) return;
		listener.Stop();
		acceptThread.Join();
		listener = null;
		acceptThread = null;
	}

	void AcceptLoop()
	{
		TcpListener l = listener;
		while (true)
		{
			TcpClient client;
			try
			{
				client = l.AcceptTcpClient();
			}
			catch (SocketException) { return; }
			catch (ObjectDisposedException) { return; }
			catch (InvalidOperationException) { return; }
			ThreadPool.QueueUserWorkItem(_ => Serve(client));
		}
	}

	void Serve(TcpClient client)
	{
		using (client)
		{
			try
			{
				client.ReceiveTimeout = 10000;
				client.SendTimeout = 10000;
				NetworkStream stream = client.GetStream();
				Handle(stream);
			}
			catch (IOException) { }
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}
	}

	void Handle(NetworkStream stream)
	{
		// The head, up to the blank line.
		MemoryStream head = new MemoryStream();
		int b, match = 0;
		while (match < 4)
		{
			b = stream.ReadByte();
			if (b < 0) return;
			head.WriteByte((byte)b);
			if (head.Length > 65536) { Respond(stream, 400, "Bad Request", "head too long", false); return; }
			match = (b == "\r\n\r\n"[match]) ? match + 1 : (b == '\r' ? 1 : 0);
		}
		string[] headLines = Encoding.ASCII.GetString(head.ToArray()).Split(new string[] { "\r\n" }, StringSplitOptions.None);
		string[] requestLine = headLines[0].Split(' ');
		if (requestLine.Length != 3 || !requestLine[2].StartsWith("HTTP/", StringComparison.Ordinal))
		{
			Respond(stream, 400, "Bad Request", "bad request line", false);
			return;
		}
		string method = requestLine[0];
		string target = requestLine[1];

		Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		for (int i = 1; i < headLines.Length; i++)
		{
			int colon = headLines[i].IndexOf(':');
			if (colon > 0) headers[headLines[i].Substring(0, colon).Trim()] = headLines[i].Substring(colon + 1).Trim();
		}

		// The body, by Content-Length.
		byte[] body = new byte[0];
		string value;
		if (headers.TryGetValue("Content-Length", out value))
		{
			int length;
			if (!int.TryParse(value, out length) || length < 0 || length > 1 << 20)
			{
				Respond(stream, 400, "Bad Request", "bad Content-Length", false);
				return;
			}
			if (length > 0 && headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
			{
				byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
				stream.Write(cont, 0, cont.Length);
			}
			body = new byte[length];
			int read = 0;
			while (read < length)
			{
				int n = stream.Read(body, read, length - read);
				if (n <= 0) return;
				read += n;
			}
		}

		// Absolute form (through the proxy) or origin form.
		string path, query;
		Uri uri;
		if (target.StartsWith("/", StringComparison.Ordinal))
		{
			int q = target.IndexOf('?');
			path = q < 0 ? target : target.Substring(0, q);
			query = q < 0 ? "" : target.Substring(q + 1);
		}
		else if (Uri.TryCreate(target, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
		{
			path = uri.AbsolutePath;
			query = uri.Query.TrimStart('?');
		}
		else
		{
			Respond(stream, 400, "Bad Request", "bad request target", false);
			return;
		}
		string name = path.Substring(path.LastIndexOf('/') + 1);
		bool withBody = method != "HEAD";

		if (name == GameData.VersionFileName)
		{
			string version = data.VersionFile();
			if (version == null) Respond(stream, 404, "Not Found", "not found", withBody);
			else Respond(stream, 200, "OK", version, withBody);
		}
		else if (name == ScriptName)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			ParseForm(query, fields);
			ParseForm(Encoding.UTF8.GetString(body), fields);
			Respond(stream, 200, "OK", data.Answer(fields), withBody);
		}
		else
		{
			Respond(stream, 404, "Not Found", "not found", withBody);
		}
	}

	/// <summary>Adds the fields of an application/x-www-form-urlencoded text; a later field wins.</summary>
	public static void ParseForm(string text, Dictionary<string, string> fields)
	{
		foreach (string pair in text.Split('&'))
		{
			if (pair.Length == 0) continue;
			int eq = pair.IndexOf('=');
			string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			string val = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			fields[key] = val;
		}
	}

	static void Respond(NetworkStream stream, int code, string reason, string text, bool withBody)
	{
		byte[] body = Utf8.GetBytes(text);
		string head = "HTTP/1.1 " + code + " " + reason + "\r\n"
			+ "Content-Type: text/plain; charset=utf-8\r\n"
			+ "Content-Length: " + body.Length + "\r\n"
			+ "Connection: close\r\n\r\n";
		byte[] headBytes = Encoding.ASCII.GetBytes(head);
		stream.Write(headBytes, 0, headBytes.Length);
		if (withBody) stream.Write(body, 0, body.Length);
		stream.Flush();
	}
}
