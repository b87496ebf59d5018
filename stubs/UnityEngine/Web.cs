// Stand-in for Unity's WWW: a real HTTP request through HttpClient, polled through isDone. Every request goes through
// http_proxy (default http://127.0.0.1:8080), which must be on 127.0.0.1; no_proxy is not read.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW
	{
		private static readonly Lazy<HttpClient> s_client = new Lazy<HttpClient>(() =>
		{
			string setting = Environment.GetEnvironmentVariable("http_proxy");
			Uri proxy = new Uri(string.IsNullOrEmpty(setting) ? "http://127.0.0.1:8080" : setting);
			if (proxy.Host != "127.0.0.1")
			{
				throw new HttpRequestException("http_proxy is not on 127.0.0.1: " + setting);
			}
			return new HttpClient(new HttpClientHandler { Proxy = new WebProxy(proxy), UseProxy = true });
		});

		private Task m_task;
		private byte[] m_bytes;
		private string m_error;

		public WWW(string url) : this(url, null, null)
		{
		}

		// With post data the request is a POST carrying it; without, a GET.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
			}
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
					{
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
			}
			// Only the file asked for is printed: the game keeps its server's address out of sight.
			EngineHost.Print("request: " + request.Method + " " + request.RequestUri.Segments[request.RequestUri.Segments.Length - 1] + request.RequestUri.Query);
			m_task = Send(request);
		}

		private async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await s_client.Value.SendAsync(request).ConfigureAwait(false))
				{
					m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
					{
						m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				m_error = e.Message;
			}
		}

		public bool isDone { get { return m_task.IsCompleted; } }

		public byte[] bytes { get { return isDone ? m_bytes : null; } }

		public string text { get { return isDone && m_bytes != null ? Encoding.UTF8.GetString(m_bytes) : ""; } }

		public string error { get { return isDone ? m_error : null; } }

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}
	}
}
