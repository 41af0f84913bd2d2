/*
 * Defines a store entry that needs no configuration. Validate always returns true and DumpKeys
 * reports that no keys exist.
 */
using BridaBex;
using UnityEngine;

namespace QuabeBex
{
	public class RenrenorWPStore : QuabeBex
	{
		
		private string m_sLastPurchase;
		private WebServiceScript.ResultHandler m_pResultHandler;
		
		public RenrenorWPStore() { }
		
		public override AvailableSDKs GetSdkType ()
		{
			return AvailableSDKs.WPStore;
		}
		
		public override bool Validate()
		{
			if (Application.isPlaying) {
			}
			
			return true;
		}
		
		public override string DumpKeys()
		{
			Validate();
			return GetSdkType() + ". Keys: WP has no keys";
		}
	}
}
