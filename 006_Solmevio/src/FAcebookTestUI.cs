using UnityEngine;
using System.Collections.Generic;
#if !UNITY_WP8
using Prime31;
#endif
public class FAcebookTestUI : MonoBehaviour {

    #region Actual Class
    void OnGUI()
    {
        int nYInd = 3;
        int nYSize = 50;
        int nXSize = 150;
        int nLabcount = 0;
        GUI.Label(new Rect(0, (nLabcount++) * 20, 400, 30), "Session Valid[" + RenrenorFacebook.IsSessionValid() + "]" );
        GUI.Label(new Rect(0, (nLabcount++) * 20, 400, 30), "FB Stored Data[" + Player.GetInstance().GetData().GetFacebook() + "]");

        if ( GUI.Button( new Rect( 0, ( nYInd++ ) * nYSize, nXSize, nYSize ), "Logout" ))
        {
            RenrenorDirect.Facebook.Logout();
        }

        if ( GUI.Button( new Rect( 0, ( nYInd++ ) * nYSize, nXSize, nYSize ), "ParseDeepLink Test" ))
        {
            TestDeepLink();
        }

        if ( GUI.Button( new Rect( 0, ( nYInd++ ) * nYSize, nXSize, nYSize ), "Invite" ) )
            RenrenorDirect.Facebook.ShowInviteRequest("Come play my awesome game!", OnInviteCallback);
        
        if ( GUI.Button( new Rect( 0, ( nYInd++ ) * nYSize, nXSize, nYSize ), "ScreenShot" ) )
            ShareScreenshot();
        
        if ( GUI.Button( new Rect( 0, ( nYInd++ ) * nYSize, nXSize, nYSize ), "Share Image TEst") )
            ShareFeed();
    }

    public void TestDeepLink()
    {
        string sTestLink = "fb<FACEBOOK_APP_ID>armiesandants://authorize/#access_token=<ACCESS_TOKEN>&expires_in=3600&target_url=http%3A%2F%2Fwww.facebook.com%2Fappcenter%2Farmiesandantsgame%3Ffb_source%3Dnotification%26fbsid%3D1001%26request_ids%3D1409616309307844%26ref%3Dnotif%26app_request_type%3Duser_to_user";
        RenrenorDirect.Facebook.ParseDeepLink( sTestLink, false );
    }

    public void ShareScreenshot()
    {
        if (RenrenorDirect.Facebook.HasSharePermission())
        {
            RenrenorDirect.Facebook.TakeScreenshotNow();
            RenrenorDirect.Facebook.ShareScreenshot("Test screen", "Just TEST", null, string.Empty);
        }
        else
        {
            Debug.LogError("Has no share permission");
        }
    }
    
    public void ShareFeed()
    {
        var data = new Dictionary<string, object>() {
                        { "link", "http://www.gamestudio.example" },
                        { "name", "Armies & Ants" },
                        { "picture", "http://www.images.example/uploads/share_picture.jpg" },
                        { "caption", "I've just destroyed this guy! Come play with me!" },
                        { "description", "Armies & Ants battle results" }
                    };
        
        FacebookCombo.showFacebookShareDialog(data);
    }
                
    public void OnInviteCallback(List<string> vFBPlayerIDs, string sRequestID, string sError)
    {
        if (sError != null)
        {
            Debug.Log("OnInviteCallback Error");
            return;
        }
        string sResult = string.Empty;

        foreach (var i in vFBPlayerIDs )
        {
            sResult = sResult + "req[" + i + "] ";
        }

        Debug.Log("==> sRequest [" + sRequestID + "] playerIDs: " + sResult );
    }
    
    
    #endregion
}
