/*
 * Registers the device for push messages. A temporary GameObject carries this component, which
 * asks Google Cloud Messaging for a registration ID. A coroutine polls for that ID and then sends
 * it with device details to the push server as a GET request. The caller's callback gets the
 * outcome, and the object then destroys itself. The ID field is written by the registration event
 * and read by the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class RenrenorRemotePushNotification : MonoBehaviour
{
    public delegate void OnFinishCallback(bool bHasError, string sError);

    string m_sGCMRegistrationID;
    OnFinishCallback m_pOnFinishCallback;

    /// <summary>
    /// Callers keep no reference, because the created object ends its own life in OnFinish once the
    /// coroutine completes.
    /// </summary>
    public static void RegisterToken(string sPlayerGameID, string sPNAddress, OnFinishCallback pOnFinishCallback)
    {
        GameObject pMonoBehaviour = new GameObject("RenrenorRemotePushNotification", new System.Type[] { typeof(RenrenorRemotePushNotification) });
        RenrenorRemotePushNotification pRenrenorRemotePushNotification = pMonoBehaviour.AddComponent<RenrenorRemotePushNotification>();
        pRenrenorRemotePushNotification.Register(sPlayerGameID, sPNAddress, pOnFinishCallback);
    }

    void Register(string sPlayerGameID, string sPNAddress, OnFinishCallback pOnFinishCallback)
    {
        m_pOnFinishCallback = pOnFinishCallback;
        // The ID arrives later through this event, so the coroutine polls the field instead of
        // waiting on the event.
        GoogleCloudMessagingManager.registrationSucceededEvent += (string regID) => {
            m_sGCMRegistrationID = regID;
        };
        GoogleCloudMessaging.register(RenrenorConfigReader.GetAppConfig().AndroidGCM);

        StartCoroutine(CheckPushNotificationAccept(sPlayerGameID, sPNAddress));
    }

    IEnumerator CheckPushNotificationAccept(string sPlayerId, string sPNAddress)
    {
        Lokaki.LANGUAGES eLang = Lokaki.GetSystemLanguage();
        bool bRegistered = false;
        int iCounter = 0;
        // The post-increment test runs the body at most five times (counter 0 to 4). With a 0.5 s
        // wait after each miss, the ID is awaited for about 2.5 seconds.
        while (iCounter++ < 5)
        {
            string sPlatform = "Android";
            if(m_sGCMRegistrationID != null)
            {
                string sRegistrationToken = m_sGCMRegistrationID;

                Dictionary<string, string> pParams = new Dictionary<string, string>();
                pParams["token"] = sRegistrationToken;
                pParams["device_id"] = sPlayerId;
                pParams["device_os"] = sPlatform;
                pParams["publisher"] = RenrenorConfigReader.GetPublisher().ToString();
                pParams["language"] = eLang.ToString();

                string sURL = null;
                foreach (string sKey in pParams.Keys)
                {
                    // The first key gets "?" and later keys get "&", e.g.
                    // ?token=abc&device_id=7&device_os=Android; the result is then prefixed with
                    // the server address.
                    sURL = sURL == null ? "?" + sKey + "=" + pParams[sKey] : sURL + "&" + sKey + "=" + pParams[sKey];
                }
                sURL = sPNAddress + sURL;

                WWW pGet = new WWW(sURL);
                yield return pGet;

                // This is set before the response is checked, so a failed request still counts as
                // registered and the "couldn't get the token" error is not sent as well.
                bRegistered = true;

                Debug.Log("pGet.error:" + pGet.error);
                if (pGet.error == null)
                {
                    OnCompleteWithSuccess();
                }
                else
                {
                    OnCompleteWithError(pGet.error);
                }

                break;
            }

            yield return new WaitForSeconds(.5f);
        }

        if (!bRegistered)
        {
            OnCompleteWithError("couldn't get the token");
        }

        OnFinish();
    }

    void OnFinish()
    {
        // The callback is cleared before destruction so nothing reaches the caller after this
        // point.
        m_pOnFinishCallback = null;
        Destroy(gameObject);
    }

    void OnCompleteWithSuccess()
    {
        if (m_pOnFinishCallback != null)
        {
            m_pOnFinishCallback(false, string.Empty);
        }
    }

    void OnCompleteWithError(string sError)
    {
        if (m_pOnFinishCallback != null)
        {
            m_pOnFinishCallback(true, sError);
        }
    }
}
