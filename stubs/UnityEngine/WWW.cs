// Stand-in for Unity's WWW and WWWForm: real HTTP GET and POST through HttpClient, run in the background.
// The http_proxy (or HTTP_PROXY) environment variable is read at each request; a coroutine that yields
// a WWW waits until isDone.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		volatile bool done;
		Task request;
		string failure;
		byte[] body;

		// GET
		public WWW(string url)
		{
			request = Task.Run(() => Fetch(url, null));
		}

		// POST of the form's fields, urlencoded
		public WWW(string url, WWWForm form)
		{
			request = Task.Run(() => Fetch(url, form.data));
		}

		async Task Fetch(string url, byte[] post)
		{
			try
			{
				HttpClientHandler handler = new HttpClientHandler();
				string proxy = Environment.GetEnvironmentVariable("http_proxy");
				if (string.IsNullOrEmpty(proxy)) proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
				if (string.IsNullOrEmpty(proxy)) handler.UseProxy = false;
				else
				{
					handler.Proxy = new WebProxy(proxy);
					handler.UseProxy = true;
				}
				using (HttpClient client = new HttpClient(handler))
				{
					HttpResponseMessage response;
					if (post == null) response = await client.GetAsync(url);
					else
					{
						ByteArrayContent content = new ByteArrayContent(post);
						content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
						response = await client.PostAsync(url, content);
					}
					using (response)
					{
						body = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
			finally
			{
				done = true;
			}
		}

		public bool isDone { get { return done; } }

		/// <summary>Blocks until the answer is in (at most the given time), so that runs repeat frame for frame.</summary>
		internal void Wait(int milliseconds) { request.Wait(milliseconds); }

		// null until done and on success
		public string error { get { return done ? failure : null; } }

		public string text { get { return done && body != null ? Encoding.UTF8.GetString(body) : ""; } }

		public string data { get { return text; } }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in fields)
				{
					if (sb.Length > 0) sb.Append('&');
					sb.Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value ?? ""));
				}
				return Encoding.ASCII.GetBytes(sb.ToString());
			}
		}
	}
}
