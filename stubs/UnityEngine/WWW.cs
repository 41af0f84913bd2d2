// Stand-in for the Unity engine (UnityEngine): WWW (a download or a form post done by .NET's HttpClient in the
// background; file:// addresses are read from disk) and WWWForm (an url-encoded form).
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
		private static readonly HttpClient s_pClient = new HttpClient();

		private readonly string m_sUrl;
		private readonly int m_iCacheVersion;
		private volatile bool m_bIsDone;
		private byte[] m_vBytes = new byte[0];
		private string m_sError;
		private Dictionary<string, string> m_vResponseHeaders = new Dictionary<string, string>();
		private Texture2D m_pTexture;
		private AssetBundle m_pAssetBundle;

		#region Construction

		public WWW(string sUrl) : this(sUrl, null, (Dictionary<string, string>)null) { }

		public WWW(string sUrl, WWWForm pForm) : this(sUrl, pForm.data, pForm.HeaderDictionary()) { }

		public WWW(string sUrl, byte[] vPostData) : this(sUrl, vPostData, (Dictionary<string, string>)null) { }

		public WWW(string sUrl, byte[] vPostData, Hashtable vHeaders) : this(sUrl, vPostData, ToDictionary(vHeaders)) { }

		/// <summary>
		/// Starts the request at once: a POST when vPostData is given, else a GET.
		/// </summary>
		public WWW(string sUrl, byte[] vPostData, Dictionary<string, string> vHeaders) : this(sUrl, vPostData, vHeaders, -1) { }

		private WWW(string sUrl, byte[] vPostData, Dictionary<string, string> vHeaders, int iCacheVersion)
		{
			m_sUrl = sUrl;
			m_iCacheVersion = iCacheVersion;
			Task.Run(() => Fetch(sUrl, vPostData, vHeaders));
		}

		private static Dictionary<string, string> ToDictionary(Hashtable vHeaders)
		{
			Dictionary<string, string> vResult = new Dictionary<string, string>();
			if (vHeaders != null)
				foreach (DictionaryEntry pEntry in vHeaders) vResult[pEntry.Key.ToString()] = pEntry.Value == null ? "" : pEntry.Value.ToString();
			return vResult;
		}

		private async Task Fetch(string sUrl, byte[] vPostData, Dictionary<string, string> vHeaders)
		{
			try
			{
				if (sUrl.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					m_vBytes = File.ReadAllBytes(new Uri(sUrl).LocalPath);
					return;
				}
				using (HttpRequestMessage pRequest = new HttpRequestMessage(vPostData == null ? HttpMethod.Get : HttpMethod.Post, sUrl))
				{
					string sContentType = "application/x-www-form-urlencoded";
					if (vHeaders != null)
					{
						foreach (KeyValuePair<string, string> pHeader in vHeaders)
						{
							if (string.Equals(pHeader.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) sContentType = pHeader.Value;
							else pRequest.Headers.TryAddWithoutValidation(pHeader.Key, pHeader.Value);
						}
					}
					if (vPostData != null)
					{
						pRequest.Content = new ByteArrayContent(vPostData);
						pRequest.Content.Headers.TryAddWithoutValidation("Content-Type", sContentType);
					}
					using (HttpResponseMessage pResponse = await s_pClient.SendAsync(pRequest).ConfigureAwait(false))
					{
						m_vBytes = await pResponse.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						Dictionary<string, string> vResponseHeaders = new Dictionary<string, string>();
						vResponseHeaders["STATUS"] = "HTTP/1.1 " + (int)pResponse.StatusCode + " " + pResponse.ReasonPhrase;
						foreach (KeyValuePair<string, IEnumerable<string>> pHeader in pResponse.Headers) vResponseHeaders[pHeader.Key.ToUpperInvariant()] = string.Join(", ", pHeader.Value);
						foreach (KeyValuePair<string, IEnumerable<string>> pHeader in pResponse.Content.Headers) vResponseHeaders[pHeader.Key.ToUpperInvariant()] = string.Join(", ", pHeader.Value);
						m_vResponseHeaders = vResponseHeaders;
						if (!pResponse.IsSuccessStatusCode) m_sError = (int)pResponse.StatusCode + " " + pResponse.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				m_sError = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally
			{
				// This only records the url, version and length, and no line here reads the cache
				// back. So LoadFromCacheOrDownload downloads again every time, unlike Unity, which
				// returns an already cached copy of that version without downloading.
				if (m_sError == null && m_iCacheVersion >= 0) Caching.Store(sUrl, m_iCacheVersion, m_vBytes.Length);
				m_bIsDone = true;
			}
		}

		/// <summary>
		/// Downloads like new WWW(sUrl) and remembers the url and version in Caching.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string sUrl, int iVersion) { return new WWW(sUrl, null, null, iVersion); }

		#endregion

		#region Answer

		public string url { get { return m_sUrl; } }
		public bool isDone { get { return m_bIsDone; } }
		/// <summary>
		/// Only 0 until the request ends and 1 afterwards, unlike Unity, where progress rises step
		/// by step during the download.
		/// </summary>
		public float progress { get { return m_bIsDone ? 1f : 0f; } }

		/// <summary>
		/// Null while in progress and after a success; the reason of a failure.
		/// </summary>
		public string error { get { return m_bIsDone ? m_sError : null; } }

		public byte[] bytes { get { return m_bIsDone ? m_vBytes : new byte[0]; } }
		public string text { get { return m_bIsDone ? Encoding.UTF8.GetString(m_vBytes) : ""; } }
		public Dictionary<string, string> responseHeaders { get { return m_bIsDone ? m_vResponseHeaders : new Dictionary<string, string>(); } }

		public Texture2D texture
		{
			get
			{
				if (!m_bIsDone) return new Texture2D(2, 2);
				if (m_pTexture == null)
				{
					m_pTexture = new Texture2D(2, 2);
					m_pTexture.LoadImage(m_vBytes);
				}
				return m_pTexture;
			}
		}

		public void LoadImageIntoTexture(Texture2D pTexture)
		{
			if (m_bIsDone) pTexture.LoadImage(m_vBytes);
		}

		public AssetBundle assetBundle
		{
			get
			{
				// Any successful, non-empty download gives a new AssetBundle built without the
				// downloaded bytes, unlike Unity, which loads the bundle from that data.
				if (m_pAssetBundle == null && m_bIsDone && m_sError == null && m_vBytes.Length > 0) m_pAssetBundle = new AssetBundle();
				return m_pAssetBundle;
			}
		}

		/// <summary>
		/// bThreeD is ignored here, as are bStream and eAudioType in the overloads below, unlike
		/// Unity, which uses them when it makes the clip.
		/// </summary>
		public AudioClip GetAudioClip(bool bThreeD) { return AudioClip.FromFile(Path.GetFileNameWithoutExtension(m_sUrl), bytes); }
		public AudioClip GetAudioClip(bool bThreeD, bool bStream) { return GetAudioClip(bThreeD); }
		public AudioClip GetAudioClip(bool bThreeD, bool bStream, AudioType eAudioType) { return GetAudioClip(bThreeD); }

		/// <summary>
		/// Does nothing in this stub, so a request still in flight runs on to its end, unlike
		/// Unity, where Dispose aborts an unfinished download and frees it.
		/// </summary>
		public void Dispose() { }

		#endregion

		#region Escaping

		/// <summary>
		/// Escapes text for an url (spaces become '+').
		/// </summary>
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

		#endregion
	}

	/// <summary>
	/// Form fields to post with WWW, sent url-encoded.
	/// </summary>
	public class WWWForm
	{
		private readonly List<KeyValuePair<string, string>> m_vFields = new List<KeyValuePair<string, string>>();

		public void AddField(string sFieldName, string sValue) { m_vFields.Add(new KeyValuePair<string, string>(sFieldName, sValue ?? "")); }
		public void AddField(string sFieldName, int iValue) { AddField(sFieldName, iValue.ToString()); }

		/// <summary>
		/// The headers to send with the form: its content type.
		/// </summary>
		public Hashtable headers
		{
			get
			{
				Hashtable vHeaders = new Hashtable();
				vHeaders["Content-Type"] = "application/x-www-form-urlencoded";
				return vHeaders;
			}
		}

		internal Dictionary<string, string> HeaderDictionary()
		{
			Dictionary<string, string> vHeaders = new Dictionary<string, string>();
			vHeaders["Content-Type"] = "application/x-www-form-urlencoded";
			return vHeaders;
		}

		public byte[] data
		{
			get
			{
				StringBuilder pText = new StringBuilder();
				foreach (KeyValuePair<string, string> pField in m_vFields)
				{
					if (pText.Length > 0) pText.Append('&');
					pText.Append(WWW.EscapeURL(pField.Key)).Append('=').Append(WWW.EscapeURL(pField.Value));
				}
				return Encoding.UTF8.GetBytes(pText.ToString());
			}
		}
	}
}
