/*
 * Draws a titled IMGUI window showing BannerText while a flag, set by Show and cleared by Stop, is
 * on.
 */
using UnityEngine;

namespace Solmevio.AdSystem.FakeService
{
	public class RenrenorFakeBannerUI : MonoBehaviour
	{
		private bool m_bIsShowing = false;
		private Rect m_pBannerWindowRect = new Rect();

		public string BannerText {get;set;}

		public RenrenorFakeBannerUI()
		{}

		public void Show()
		{
			m_bIsShowing = true;
		}

		public void Stop()
		{
			m_bIsShowing = false;
		}

		public void OnGUI()
		{
			if(m_bIsShowing == false)
				return;

			// The window spans the screen width minus 50 px each side, 100 px tall, 10 px above
			// the bottom; on 1920x1080 it sits at (50, 970) sized 1820x100.
			m_pBannerWindowRect = GUILayout.Window(
				0,
				new Rect(50, (float)(Screen.height - 110), Screen.width - 100, 100),
				(_ID) => {

				GUILayout.BeginVertical();
				{
					ShowBannerText();
				}
				GUILayout.EndVertical();
			}, "Renrenor Fake Banner");
		}

		protected void ShowBannerText()
		{
			GUILayout.Label(BannerText);
		}
	}
}
