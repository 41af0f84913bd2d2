// Stand-in for BestHTTP's `HTTPRequest`, `HTTPResponse` and its update object: a request sent with
// System.Net.Http.HttpClient (form fields as an url-encoded body, headers as given), whose callback
// is called on the engine's main loop by `HTTPUpdateDelegator` once it ends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest
	{
		#region Fields

		private Uri m_pUri;
		private OnRequestFinishedDelegate m_pCallback;
		private List<KeyValuePair<string, string>> m_lFields = new List<KeyValuePair<string, string>>();
		private Dictionary<string, List<string>> m_dHeaders = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

		#endregion

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			m_pUri = uri;
			m_pCallback = callback;
			State = HTTPRequestStates.Initial;
		}

		#region Properties

		public HTTPRequestStates State { get; private set; }

		/// <summary>What went wrong when State is Error.</summary>
		public Exception Exception { get; private set; }

		/// <summary>The server's answer, or null when none arrived.</summary>
		public HTTPResponse Response { get; private set; }

		public Uri CurrentUri
		{
			get { return m_pUri; }
		}

		#endregion

		#region Building

		public void AddField(string fieldName, string value)
		{
			m_lFields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddHeader(string name, string value)
		{
			List<string> lValues;
			if (!m_dHeaders.TryGetValue(name, out lValues))
			{
				lValues = new List<string>();
				m_dHeaders[name] = lValues;
			}
			lValues.Add(value);
		}

		/// <summary>The values of a header of this request, or null when it has none.</summary>
		public List<string> GetHeaderValues(string name)
		{
			List<string> lValues;
			return m_dHeaders.TryGetValue(name, out lValues) ? lValues : null;
		}

		#endregion

		#region Sending

		/// <summary>Sends the request; the callback runs on the main loop once it ends.</summary>
		public HTTPRequest Send()
		{
			HTTPUpdateDelegator.CheckInstance();
			State = HTTPRequestStates.Processing;
			Exception = null;
			Response = null;
			Task.Run(SendAsync);
			return this;
		}

		private async Task SendAsync()
		{
			SocketsHttpHandler pHandler = new SocketsHttpHandler();
			if (HTTPManager.ConnectTimeout > TimeSpan.Zero)
			{
				pHandler.ConnectTimeout = HTTPManager.ConnectTimeout;
			}
			if (HTTPManager.MaxConnectionIdleTime > TimeSpan.Zero)
			{
				pHandler.PooledConnectionIdleTimeout = HTTPManager.MaxConnectionIdleTime;
			}
			if (HTTPManager.MaxConnectionPerServer > 0)
			{
				pHandler.MaxConnectionsPerServer = HTTPManager.MaxConnectionPerServer;
			}

			CancellationTokenSource pTimeout = HTTPManager.RequestTimeout > TimeSpan.Zero ? new CancellationTokenSource(HTTPManager.RequestTimeout) : new CancellationTokenSource();
			using (HttpClient pClient = new HttpClient(pHandler))
			using (pTimeout)
			{
				pClient.Timeout = Timeout.InfiniteTimeSpan;
				HttpRequestMessage pMessage = new HttpRequestMessage(HttpMethod.Post, m_pUri);
				pMessage.Content = new FormUrlEncodedContent(m_lFields);
				foreach (KeyValuePair<string, List<string>> pHeader in m_dHeaders)
				{
					pMessage.Headers.TryAddWithoutValidation(pHeader.Key, pHeader.Value);
				}
				if (!HTTPManager.KeepAliveDefaultValue)
				{
					pMessage.Headers.ConnectionClose = true;
				}

				try
				{
					using (HttpResponseMessage pAnswer = await pClient.SendAsync(pMessage, pTimeout.Token))
					{
						byte[] vData = await pAnswer.Content.ReadAsByteArrayAsync(pTimeout.Token);
						Response = new HTTPResponse(vData);
						State = HTTPRequestStates.Finished;
					}
				}
				catch (OperationCanceledException)
				{
					State = pTimeout.IsCancellationRequested ? HTTPRequestStates.TimedOut : HTTPRequestStates.ConnectionTimedOut;
				}
				catch (Exception e)
				{
					Exception = e;
					State = HTTPRequestStates.Error;
				}
			}

			HTTPUpdateDelegator.Post(CallCallback);
		}

		private void CallCallback()
		{
			if (m_pCallback != null)
			{
				m_pCallback(this, Response);
			}
		}

		#endregion
	}

	public class HTTPResponse
	{
		private byte[] m_vData;

		internal HTTPResponse(byte[] vData)
		{
			m_vData = vData;
		}

		/// <summary>The body as UTF-8 text.</summary>
		public string DataAsText
		{
			get { return m_vData != null ? System.Text.Encoding.UTF8.GetString(m_vData) : null; }
		}
	}

	/// <summary>Calls the finished requests' callbacks on the engine's main loop.</summary>
	public class HTTPUpdateDelegator : MonoBehaviour
	{
		private static HTTPUpdateDelegator m_pInstance;
		private static ConcurrentQueue<Action> m_qCallbacks = new ConcurrentQueue<Action>();

		/// <summary>Creates the update object (kept across level loads) if there is none.</summary>
		public static void CheckInstance()
		{
			if (m_pInstance == null)
			{
				GameObject pObject = new GameObject("HTTP Update Delegator");
				DontDestroyOnLoad(pObject);
				m_pInstance = pObject.AddComponent<HTTPUpdateDelegator>();
			}
		}

		internal static void Post(Action pCallback)
		{
			m_qCallbacks.Enqueue(pCallback);
		}

		void Update()
		{
			Action pCallback;
			while (m_qCallbacks.TryDequeue(out pCallback))
			{
				pCallback();
			}
		}
	}
}
