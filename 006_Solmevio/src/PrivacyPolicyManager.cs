/*
 * Shows the privacy policy popup until the player acknowledges it, and remembers this in
 * PlayerPrefs as an int flag. Either button marks the policy as shown; the second button also
 * opens the policy page in a web view.
 */
using System;
using UnityEngine;
using UI;

public class PrivacyPolicyManager
{
   public static bool PrivacyPolicyWasShown
   {
      get
      {
         return PlayerPrefs.GetInt("PrivacyPolicyWasShown1", 0) > 0;
      }
      set
      {
         PlayerPrefs.SetInt("PrivacyPolicyWasShown1", value ? 1 : 0);
      }
   }

   public static void CheckPrivacyWasShown()
   {
      Debug.LogError("CheckPrivacyWasShown: " + PrivacyPolicyWasShown);
      if (!PrivacyPolicyWasShown)
      {
         ShowPrivacyPopup(true);
      }
   }

   public static void ShowPrivacyPopup(bool bQueued = false)
   {
      if(bQueued)
      {
         // In queued mode, OnOpenPopup is handed to the popup queue to fill in later; otherwise
         // the popup is spawned and filled at once.
         GenericPopup.SpawnForQueue(OnOpenPopup);
      }
      else
      {
         var popup = GenericPopup.Spawn();
         OnOpenPopup(popup);
      }
   }

   public static void OnOpenPopup(UIPopup pPop)
   {
      GenericPopup popup = (GenericPopup)pPop;
      var szMessage = Lokaki.GetText(1957); 
      var szMessage2 = Lokaki.GetText(1958); 
      var szOk = Lokaki.GetText(33);
      var szFullDetails = Lokaki.GetText(1959); 
      
      popup.ShowYesCancel(szMessage, szMessage2, OnClickOk, OnClickSeeMore, szOk, szFullDetails);
      popup.SetButtonColor(Defs.GUI_BUTTON_GREEN_TOP, Defs.GUI_BUTTON_GREEN_BOT);
   }

   public static void OnClickOk()
   {
      PrivacyPolicyWasShown = true;
   }

   public static void OnClickSeeMore()
   {
      string url = WebServiceHandler.GetInstance().m_ServerDefs.GetPrivacyPolicyURL();
      // The server URL's %language% placeholder is replaced with the ToString text of the current
      // language.
      url = url.Replace("%language%" , Lokaki.GetCurrentLanguage().ToString());

      WebViewPopup.OpenUrl(url, Lokaki.GetText(1957),Vector2.one);
      PrivacyPolicyWasShown = true;
   }


}
