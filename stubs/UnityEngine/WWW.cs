// Stand-in for the Unity engine: WWW and WWWForm. A WWW fetches for real in the background
// (HTTP GET, or POST when it has data, through HttpClient; a file read for file:// URLs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private static readonly HttpClient s_client = new HttpClient();

		private readonly string m_url;
		private volatile bool m_isDone;
		private volatile float m_progress;
		private byte[] m_bytes = new byte[0];
		private string m_error;
		private Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>();
		private bool m_disposed;

		public WWW(string url) : this(url, null, (Hashtable)null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, (Hashtable)null)
		{
		}

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			m_url = url;
			Dictionary<string, string> h = new Dictionary<string, string>();
			if (headers != null)
			{
				foreach (DictionaryEntry e in headers)
				{
					h[e.Key.ToString()] = e.Value == null ? "" : e.Value.ToString();
				}
			}
			Task.Run(() => Fetch(url, postData, h));
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_url = url;
			Dictionary<string, string> h = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
			Task.Run(() => Fetch(url, postData, h));
		}

		private async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url == null)
				{
					throw new ArgumentNullException("url");
				}
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = Uri.UnescapeDataString(url.Substring("file://".Length));
					m_bytes = File.ReadAllBytes(path);
					return;
				}
				using (HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url))
				{
					if (postData != null)
					{
						req.Content = new ByteArrayContent(postData);
					}
					foreach (KeyValuePair<string, string> e in headers)
					{
						if (string.Equals(e.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
						{
							if (req.Content != null)
							{
								req.Content.Headers.Remove("Content-Type");
								req.Content.Headers.TryAddWithoutValidation("Content-Type", e.Value);
							}
						}
						else if (!req.Headers.TryAddWithoutValidation(e.Key, e.Value) && req.Content != null)
						{
							req.Content.Headers.TryAddWithoutValidation(e.Key, e.Value);
						}
					}
					if (req.Content != null && !headers.ContainsKey("Content-Type") && !headers.ContainsKey("content-type"))
					{
						req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					}
					using (HttpResponseMessage res = await s_client.SendAsync(req).ConfigureAwait(false))
					{
						Dictionary<string, string> rh = new Dictionary<string, string>();
						rh["STATUS"] = "HTTP/" + res.Version + " " + (int)res.StatusCode + " " + res.ReasonPhrase;
						foreach (KeyValuePair<string, IEnumerable<string>> e in res.Headers)
						{
							rh[e.Key.ToUpperInvariant()] = string.Join(", ", e.Value);
						}
						foreach (KeyValuePair<string, IEnumerable<string>> e in res.Content.Headers)
						{
							rh[e.Key.ToUpperInvariant()] = string.Join(", ", e.Value);
						}
						m_responseHeaders = rh;
						m_bytes = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						if ((int)res.StatusCode >= 400)
						{
							m_error = (int)res.StatusCode + " " + res.ReasonPhrase;
						}
					}
				}
			}
			catch (Exception e)
			{
				Exception inner = e;
				while (inner.InnerException != null)
				{
					inner = inner.InnerException;
				}
				m_error = inner.Message;
			}
			finally
			{
				m_progress = 1f;
				m_isDone = true;
			}
		}

		public string url
		{
			get { return m_url; }
		}

		public bool isDone
		{
			get { return m_isDone; }
		}

		public float progress
		{
			get { return m_progress; }
		}

		/// <summary>
		/// Both progress values stay at 0 until the fetch ends and then jump to 1 in this stub,
		/// whereas Unity reports the share transferred so far while the request runs.
		/// </summary>
		public float uploadProgress
		{
			get { return m_isDone ? 1f : 0f; }
		}

		public int bytesDownloaded
		{
			get { return m_isDone ? m_bytes.Length : 0; }
		}

		public string error
		{
			get { return m_isDone ? m_error : null; }
		}

		public byte[] bytes
		{
			get { return m_isDone ? m_bytes : new byte[0]; }
		}

		public string text
		{
			get
			{
				byte[] b = bytes;
				int start = 0;
				if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
				{
					start = 3;
				}
				return Encoding.UTF8.GetString(b, start, b.Length - start);
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return m_responseHeaders; }
		}

		// Images are not decoded: a blank texture.
		public Texture2D texture
		{
			get { return new Texture2D(2, 2); }
		}

		public Texture2D textureNonReadable
		{
			get { return texture; }
		}

		/// <summary>
		/// The body is empty here, so the texture passed in keeps its contents, whereas Unity
		/// replaces them with the downloaded image.
		/// </summary>
		public void LoadImageIntoTexture(Texture2D tex)
		{
		}

		// The downloaded file as a bundle (its assets are blank placeholders), or null on error.
		public AssetBundle assetBundle
		{
			get
			{
				if (!m_isDone || m_error != null)
				{
					return null;
				}
				return AssetBundle.CreateFromMemoryImmediate(m_bytes);
			}
		}

		public ThreadPriority threadPriority { get; set; }

		/// <summary>
		/// Only a flag is set in this stub: the background fetch keeps running and still fills in
		/// the result, whereas Unity aborts a download that is still in progress.
		/// </summary>
		public void Dispose()
		{
			m_disposed = true;
		}

		/// <summary>
		/// The version is ignored and nothing is cached in this stub, so each call downloads again,
		/// whereas Unity stores the bundle in its cache under that version and reuses it.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		/// <summary>
		/// The crc is ignored too, whereas Unity checks the downloaded bundle against it and
		/// reports an error when they differ.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			return new WWW(url);
		}

		public static string EscapeURL(string s)
		{
			return EscapeURL(s, Encoding.UTF8);
		}

		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null)
			{
				return null;
			}
			return Encoding.ASCII.GetString(WebUtility.UrlEncodeToBytes(e.GetBytes(s), 0, e.GetByteCount(s)));
		}

		public static string UnEscapeURL(string s)
		{
			return UnEscapeURL(s, Encoding.UTF8);
		}

		public static string UnEscapeURL(string s, Encoding e)
		{
			if (s == null)
			{
				return null;
			}
			byte[] b = Encoding.ASCII.GetBytes(s);
			return e.GetString(WebUtility.UrlDecodeToBytes(b, 0, b.Length));
		}
	}

	public sealed class WWWForm
	{
		private readonly List<string> m_names = new List<string>();
		private readonly List<byte[]> m_values = new List<byte[]>();
		private readonly List<string> m_fileNames = new List<string>();
		private readonly List<string> m_types = new List<string>();
		private bool m_containsFiles;
		private readonly string m_boundary = "----stand-in-" + Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value)
		{
			AddField(fieldName, value, Encoding.UTF8);
		}

		public void AddField(string fieldName, string value, Encoding e)
		{
			m_names.Add(fieldName);
			m_values.Add(e.GetBytes(value ?? ""));
			m_fileNames.Add(null);
			m_types.Add("text/plain; charset=\"" + e.WebName + "\"");
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddBinaryData(fieldName, contents, null, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			AddBinaryData(fieldName, contents, fileName, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_containsFiles = true;
			m_names.Add(fieldName);
			m_values.Add(contents ?? new byte[0]);
			m_fileNames.Add(fileName ?? fieldName + ".dat");
			m_types.Add(mimeType ?? "application/octet-stream");
		}

		public Hashtable headers
		{
			get
			{
				Hashtable h = new Hashtable();
				h["Content-Type"] = m_containsFiles ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}

		// The body: urlencoded fields, or multipart/form-data when binary data was added.
		public byte[] data
		{
			get
			{
				MemoryStream ms = new MemoryStream();
				if (!m_containsFiles)
				{
					for (int i = 0; i < m_names.Count; i++)
					{
						if (i > 0)
						{
							ms.WriteByte((byte)'&');
						}
						byte[] n = WebUtility.UrlEncodeToBytes(Encoding.UTF8.GetBytes(m_names[i]), 0, Encoding.UTF8.GetByteCount(m_names[i]));
						ms.Write(n, 0, n.Length);
						ms.WriteByte((byte)'=');
						byte[] v = WebUtility.UrlEncodeToBytes(m_values[i], 0, m_values[i].Length);
						ms.Write(v, 0, v.Length);
					}
					return ms.ToArray();
				}
				for (int i = 0; i < m_names.Count; i++)
				{
					StringBuilder sb = new StringBuilder();
					sb.Append("--").Append(m_boundary).Append("\r\n");
					sb.Append("Content-Type: ").Append(m_types[i]).Append("\r\n");
					sb.Append("Content-disposition: form-data; name=\"").Append(m_names[i]).Append("\"");
					if (m_fileNames[i] != null)
					{
						sb.Append("; filename=\"").Append(m_fileNames[i]).Append("\"");
					}
					sb.Append("\r\n\r\n");
					byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
					ms.Write(head, 0, head.Length);
					ms.Write(m_values[i], 0, m_values[i].Length);
					ms.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
				}
				byte[] tail = Encoding.ASCII.GetBytes("--" + m_boundary + "--\r\n");
				ms.Write(tail, 0, tail.Length);
				return ms.ToArray();
			}
		}
	}
}
