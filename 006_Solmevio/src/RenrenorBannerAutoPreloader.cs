/*
 * Keeps the "Banner" event stocked. While enabled, it waits until the ad system exists and is
 * initialised, requests a preload when no banner is available, then sleeps for the configured
 * interval before checking again.
 */
using UnityEngine;
using System.Collections;

public class RenrenorBannerAutoPreloader : MonoBehaviour
{
	private static string DEBUG_TITLE = "[RenrenorBannerAutoPreloader]: ";
	
	#region VARIABLES //________________________________________________________
	
	/// <summary>
	/// Seconds between availability checks, editable in the inspector; defaults to 200.
	/// </summary>
	[SerializeField]
	private float m_fIntervalBetweenPreloads = 200.0f;
	
	#endregion
	
	#region GENERAL FUNCS //________________________________________________________
	
	protected virtual void OnEnable()
	{
		StartCoroutine(PreloadBanners());
	}
	
	private IEnumerator PreloadBanners()
	{
		while (enabled)
		{
			while (RenrenorDirect.Ads == null || !RenrenorDirect.Ads.IsInitialized)
				yield return null;
			
			if (!RenrenorDirect.Ads.AreBannersAvailable("Banner"))
			{
				RenrenorDirect.Ads.PreloadBanner("Banner", (bool bAvailable, string sError) => 
				{
				});
			}
			
			yield return new WaitForSeconds(m_fIntervalBetweenPreloads);
		}
	}
	
	#endregion
}
