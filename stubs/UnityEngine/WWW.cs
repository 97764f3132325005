// Stand-in of the engine's web request (plain, headless): a real form POST through .NET's HttpClient and the HTTP proxy setting.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine {
	public class WWWForm {
		private readonly StringBuilder m_body = new StringBuilder();

		public void AddField(string fieldName, string value, Encoding e) {
			if (m_body.Length > 0)
				m_body.Append('&');
			m_body.Append(HttpUtility.UrlEncode(fieldName, e)).Append('=').Append(HttpUtility.UrlEncode(value, e));
		}

		internal string Body => m_body.ToString();
	}

	// Constructing it starts the request; text and error are set when isDone becomes true.
	public class WWW {
		private static readonly List<Task> s_requests = new List<Task>();
		private volatile bool m_done;

		public string text { get; private set; } = string.Empty;
		public string error { get; private set; }
		public bool isDone => m_done;

		public WWW(string url, WWWForm form) {
			lock (s_requests) {
				s_requests.RemoveAll(t => t.IsCompleted);
				s_requests.Add(Task.Run(() => Post(url, form.Body)));
			}
		}

		// The engine closing: requests still under way get a short time to finish.
		internal static void WaitForRequests() {
			Task[] requests;
			lock (s_requests)
				requests = s_requests.ToArray();
			Task.WaitAll(requests, 3000);
		}

		private async Task Post(string url, string body) {
			try {
				using (HttpClient client = new HttpClient(Handler()))
				using (StringContent content = new StringContent(body, Encoding.ASCII, "application/x-www-form-urlencoded")) {
					content.Headers.ContentType.CharSet = null;
					HttpResponseMessage response = await client.PostAsync(url, content);
					text = await response.Content.ReadAsStringAsync();
					if (!response.IsSuccessStatusCode)
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e) {
				error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			m_done = true;
		}

		// The proxy named by HTTP_PROXY (read now, so a setting made while running counts), else the system default.
		private static HttpClientHandler Handler() {
			string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY") ?? Environment.GetEnvironmentVariable("http_proxy");
			HttpClientHandler handler = new HttpClientHandler();
			if (!string.IsNullOrEmpty(proxy))
				handler.Proxy = new WebProxy(new Uri(proxy));
			return handler;
		}
	}
}
