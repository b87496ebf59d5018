// Stand-in for Unity's WWW: a real HTTP request through HttpClient (which honours http_proxy), polled through isDone.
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
		private static readonly HttpClient s_client = new HttpClient();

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
				using (HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false))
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
