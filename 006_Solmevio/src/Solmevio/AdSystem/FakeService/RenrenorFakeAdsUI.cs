/*
 * Draws the fake ad as a large IMGUI window while it is shown, with the ad text, a rounded
 * countdown and a Close Ad button that asks FakeAdsProvider to force-close the ad. Show and Stop
 * only set a flag, and OnGUI checks that flag on each GUI pass.
 */
using UnityEngine;

namespace Solmevio.AdSystem.FakeService
{
    public class RenrenorFakeAdsUI : MonoBehaviour
    {
        public string               AdText
        {
            get; set;
        }

        public float                AdRemainingTime
        {
            get; set;
        }
        
        public RenrenorFakeAds           FakeAdsProvider
        {
            get; set;
        }

        bool                        m_bIsShowing                = false;

        public void Show()
        {
            this.m_bIsShowing       = true;
        }

        public void Stop()
        {
            this.m_bIsShowing       = false;
        }
    
        public void OnGUI()
        {
            if (!m_bIsShowing)
            {
                return;
            }

            // The window is inset 50 pixels on every side, so it fills the screen except for a
            // 100-pixel total margin in each dimension.
            GUILayout.Window(1, new Rect(50, 50, Screen.width - 100, Screen.height - 100), (int id) =>
            {
                GUILayout.BeginVertical();
                ShowAdText();
                
                GUILayout.Space(100);

                ShowCountDown();

                GUILayout.Space(100);

                ShowSkipAdButton();

                GUILayout.EndVertical();
            }, "Renrenor Fake Ad");

        }

        protected void ShowCountDown()
        {
            GUILayout.Label("Remaining Time");
            GUILayout.Space(10);
            // Rounded to whole seconds, so 4.6 displays as 5.
            GUILayout.Label( Mathf.Round( AdRemainingTime).ToString() );
        }

        protected void ShowAdText()
        {
            GUILayout.Label( AdText);
        }

        protected void ShowSkipAdButton()
        {
            if ( GUILayout.Button("Close Ad"))
            {
                // FakeAdsProvider must be assigned before the button is clicked.
                // RenrenorFakeAds.InitializeAd sets it when it adds this component.
                FakeAdsProvider.ForceCloseAd();
            }
        }
    }
}
