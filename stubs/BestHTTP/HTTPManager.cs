// Stand-in for BestHTTP's `HTTPManager`, `HTTPMethods` and `HTTPRequestStates`: the global
// connection settings (read by each request when it is sent) and the request enums.
using System;

namespace BestHTTP
{
	public static class HTTPManager
	{
		/// <summary>Longest wait for a connection; zero or less waits without limit.</summary>
		public static TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);

		/// <summary>Longest wait for a whole request; zero or less waits without limit.</summary>
		public static TimeSpan RequestTimeout = TimeSpan.FromSeconds(60);

		/// <summary>Whether connections are kept open after a request.</summary>
		public static bool KeepAliveDefaultValue = true;

		/// <summary>How long an unused open connection is kept; zero or less keeps the default.</summary>
		public static TimeSpan MaxConnectionIdleTime = TimeSpan.FromSeconds(30);

		/// <summary>No response cache is kept here, so this only holds what is set.</summary>
		public static bool IsCachingDisabled;

		/// <summary>Most connections open to one server at a time.</summary>
		public static byte MaxConnectionPerServer = 4;
	}

	/// <summary>The request methods (only POST is sent here).</summary>
	public enum HTTPMethods
	{
		Post
	}

	public enum HTTPRequestStates
	{
		Initial,
		Processing,
		Finished,
		Error,
		Aborted,
		ConnectionTimedOut,
		TimedOut
	}
}
