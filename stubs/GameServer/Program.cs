// Stands in for the game's web service: an HTTP listener on 127.0.0.1 that answers the routes the
// game's client (WebServiceHelper, WebServiceHandler, GameDataDownloader) calls, in the reply shape
// WebServiceBase.ParseResponse reads. Players live in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace GameServer
{
	/// <summary>
	/// One request as the client sends it: the route (the URL part after the controller URL) and the
	/// form fields (ctag, ci, act and the route's own fields).
	/// </summary>
	public class Request
	{
		public string m_sRoute;
		/// <summary>The server's address as the client calls it ("http://127.0.0.1:5055/").</summary>
		public string m_sServer;
		public Dictionary<string, string> m_lForm = new Dictionary<string, string>();

		public string Get(string sKey, string sDefault = null)
		{
			string sValue;
			return m_lForm.TryGetValue(sKey, out sValue) ? sValue : sDefault;
		}

		public int GetInt(string sKey, int iDefault = -1)
		{
			int iValue;
			return int.TryParse(Get(sKey), out iValue) ? iValue : iDefault;
		}
	}

	public static class Program
	{
		public const int DEFAULT_PORT = 5055;

		/// <summary>
		/// usage: GameServer [port] [resources folder] [--tutorial] [--event=TYPE]. The resources folder
		/// is the game's 006_Solmevio/Resources (holding GameSettings/ and Lokaki/); without it, it is
		/// looked for from the current and the base directory upwards. New players have the tutorial
		/// cleared (they go to their base), or with --tutorial start it, as a first install does.
		/// --event=TYPE runs that game event of Events.json (BOSS, DOUBLE_XP...) from the start.
		/// </summary>
		public static int Main(string[] args)
		{
			int iPort = DEFAULT_PORT;
			string sResources = null;
			ServerState pState = new ServerState();
			foreach (string sArg in args)
			{
				int iValue;
				if (sArg == "--tutorial")
					pState.m_bNewPlayersStartTutorial = true;
				else if (sArg.StartsWith("--event=", StringComparison.Ordinal))
					pState.m_sEvent = sArg.Substring("--event=".Length);
				else if (int.TryParse(sArg, out iValue))
					iPort = iValue;
				else
					sResources = sArg;
			}

			GameData pData = new GameData(sResources ?? GameData.FindResources());
			Routes pRoutes = new Routes(pState, pData);

			HttpListener pListener = new HttpListener();
			pListener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
			pListener.Start();
			Console.WriteLine("[GameServer] listening on http://127.0.0.1:" + iPort + "/  data: " + (pData.Root ?? "(none found)"));

			while (pListener.IsListening)
			{
				HttpListenerContext pContext = pListener.GetContext();
				try
				{
					Handle(pContext, pRoutes);
				}
				catch (Exception e)
				{
					Console.WriteLine("[GameServer] error on " + pContext.Request.Url + ": " + e);
					try
					{
						pContext.Response.StatusCode = 500;
						pContext.Response.Close();
					}
					catch (Exception)
					{
					}
				}
			}
			return 0;
		}

		static void Handle(HttpListenerContext pContext, Routes pRoutes)
		{
			HttpListenerRequest pHttp = pContext.Request;
			Request pRequest = new Request();
			pRequest.m_sRoute = Uri.UnescapeDataString(pHttp.Url.AbsolutePath.Trim('/'));
			pRequest.m_sServer = pHttp.Url.GetLeftPart(UriPartial.Authority) + "/";

			ReadQuery(pHttp.Url.Query, pRequest.m_lForm);
			if (pHttp.HasEntityBody)
			{
				byte[] vBody;
				using (MemoryStream pStream = new MemoryStream())
				{
					pHttp.InputStream.CopyTo(pStream);
					vBody = pStream.ToArray();
				}
				ReadBody(pHttp.ContentType, vBody, pRequest.m_lForm);
			}

			// Header "b" counts the form values the client gzipped (Base64 of gzip, values over 30
			// characters, when the server definitions turn compact requests on).
			int iBlocks;
			if (int.TryParse(pHttp.Headers["b"], out iBlocks) && iBlocks > 0)
				UncompressValues(pRequest.m_lForm);

			string sText;
			string sContentType = "application/json; charset=utf-8";
			string sRaw = pRoutes.Download(pRequest);
			if (sRaw != null)
			{
				sText = sRaw;
				sContentType = "text/plain; charset=utf-8";
			}
			else
			{
				sText = pRoutes.Answer(pRequest);
			}

			// A path no route answers (an image the server does not have) is not found.
			if (sText == null)
			{
				pContext.Response.StatusCode = 404;
				pContext.Response.Close();
				return;
			}

			byte[] vOut = Encoding.UTF8.GetBytes(sText);
			pContext.Response.StatusCode = 200;
			pContext.Response.ContentType = sContentType;
			pContext.Response.ContentLength64 = vOut.Length;
			pContext.Response.OutputStream.Write(vOut, 0, vOut.Length);
			pContext.Response.Close();
		}

		static void ReadQuery(string sQuery, Dictionary<string, string> lForm)
		{
			if (string.IsNullOrEmpty(sQuery))
				return;
			ReadUrlEncoded(sQuery.TrimStart('?'), lForm);
		}

		static void ReadUrlEncoded(string sText, Dictionary<string, string> lForm)
		{
			foreach (string sPair in sText.Split('&'))
			{
				if (sPair.Length == 0)
					continue;
				int iEq = sPair.IndexOf('=');
				string sKey = iEq < 0 ? sPair : sPair.Substring(0, iEq);
				string sValue = iEq < 0 ? string.Empty : sPair.Substring(iEq + 1);
				lForm[WebUtility.UrlDecode(sKey)] = WebUtility.UrlDecode(sValue);
			}
		}

		static void ReadBody(string sContentType, byte[] vBody, Dictionary<string, string> lForm)
		{
			sContentType = sContentType ?? string.Empty;
			int iBoundary = sContentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (sContentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && iBoundary >= 0)
			{
				string sBoundary = sContentType.Substring(iBoundary + 9).Trim('"', ' ');
				ReadMultipart(Encoding.UTF8.GetString(vBody), sBoundary, lForm);
			}
			else
			{
				ReadUrlEncoded(Encoding.UTF8.GetString(vBody), lForm);
			}
		}

		/// <summary>
		/// Each part: headers with Content-Disposition name="key", a blank line, the value, CRLF
		/// before the next boundary.
		/// </summary>
		static void ReadMultipart(string sBody, string sBoundary, Dictionary<string, string> lForm)
		{
			string[] vParts = sBody.Split(new string[] { "--" + sBoundary }, StringSplitOptions.None);
			foreach (string sPart in vParts)
			{
				int iHeaderEnd = sPart.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				if (iHeaderEnd < 0)
					continue;
				string sHeaders = sPart.Substring(0, iHeaderEnd);
				int iName = sHeaders.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
				if (iName < 0)
					continue;
				iName += 6;
				string sName = sHeaders.Substring(iName, sHeaders.IndexOf('"', iName) - iName);
				string sValue = sPart.Substring(iHeaderEnd + 4);
				if (sValue.EndsWith("\r\n", StringComparison.Ordinal))
					sValue = sValue.Substring(0, sValue.Length - 2);
				lForm[sName] = sValue;
			}
		}

		/// <summary>
		/// Gzip's magic bytes 1f 8b 08 make every such Base64 value start with "H4sI".
		/// </summary>
		static void UncompressValues(Dictionary<string, string> lForm)
		{
			foreach (string sKey in new List<string>(lForm.Keys))
			{
				string sValue = lForm[sKey];
				if (!sValue.StartsWith("H4sI", StringComparison.Ordinal))
					continue;
				try
				{
					using (MemoryStream pIn = new MemoryStream(Convert.FromBase64String(sValue)))
					using (GZipStream pZip = new GZipStream(pIn, CompressionMode.Decompress))
					using (StreamReader pReader = new StreamReader(pZip, Encoding.UTF8))
					{
						lForm[sKey] = pReader.ReadToEnd();
					}
				}
				catch (Exception)
				{
					// Not a compressed block after all: the value stays as sent.
				}
			}
		}
	}
}
