using System.Collections.Generic;
using System.Xml.Linq;

namespace Solmevio.AdSystem.Config
{
	/// <summary>
	/// One ad network of the AdSystemConfig file: its priority and its zones (the game's zone name
	/// to the network's zone id).
	/// </summary>
	public class AdNetworkConfig
	{
		/// <summary>
		/// xNetwork is the network's element; its zones are added with AddZone.
		/// </summary>
		public AdNetworkConfig(int iPriority, XElement xNetwork)
		{
			Priority = iPriority;
			Zones = new Dictionary<string, string>();
		}

		public int Priority { get; private set; }

		public Dictionary<string, string> Zones { get; private set; }

		/// <summary>
		/// A zone added twice keeps the last id.
		/// </summary>
		public void AddZone(string sZoneName, string sZoneId)
		{
			Zones[sZoneName] = sZoneId;
		}
	}
}
