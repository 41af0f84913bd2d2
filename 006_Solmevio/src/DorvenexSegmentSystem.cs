/*
 * Component singleton that loads segment validator XML and segment XML from GameDataDownloader
 * into PlayerSegmentSystem. SetEnabled creates or destroys its host object. Start loads the data
 * and subscribes to restart and download events; OnDestroy clears the data and removes the
 * handlers.
 */
using UnityEngine;

public class DorvenexSegmentSystem : SingletonComponent<DorvenexSegmentSystem>
{
    /// <summary>
    /// Enabling creates the host only when no instance exists. Disabling destroys the instance's
    /// game object, which triggers OnDestroy.
    /// </summary>
    public static void SetEnabled(bool bEnable)
    {
        if (bEnable == true)
        {
            if (SingletonComponent<DorvenexSegmentSystem>.GetInstance() == null)
            {
                GameObject pGameObject = new GameObject("DorvenexSegmentSystem");
                pGameObject.AddComponent<DorvenexSegmentSystem>();
            }
        }
        else
        {
            if (SingletonComponent<DorvenexSegmentSystem>.GetInstance() != null)
            {
                Destroy(SingletonComponent<DorvenexSegmentSystem>.GetInstance().gameObject);
            }
        }
    }

    protected void Start()
    {
        // Loads the data first, then subscribes, then keeps the object alive across scene loads.
        ReloadXml();
     
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnGameRestart, OnGameRestart);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnFileDownloadFinish, OnFileDownloadFinish);
        DontDestroyOnLoad(gameObject);
    }

    protected void OnDestroy()
    {
        UnloadXml();
        RenrenorTriggerManager.RemoveEvent(this);
    }

    public void ReloadXml()
    {
        // Validators are loaded before segments.
        string sXml = GameDataDownloader.GetInstance().GetFile(GameDataDownloader.FILES.SegmentValidators, false);
        SingletonClass<PlayerSegmentSystem>.GetInstance().LoadXmlValidatorsEval(sXml);

        sXml = GameDataDownloader.GetInstance().GetFile(GameDataDownloader.FILES.Segment, false);
        SingletonClass<PlayerSegmentSystem>.GetInstance().LoadXmlSegments(sXml);
    }

    public void UnloadXml()
    {
        SingletonClass<PlayerSegmentSystem>.GetInstance().Clear();
    }

    /// <summary>
    /// A game restart removes the component, and with it the loaded segment data.
    /// </summary>
    protected void OnGameRestart(RenrenorTriggerEvent pEvent)
    {
        SetEnabled(false);
    }

    protected void OnFileDownloadFinish(RenrenorTriggerEvent pEvent)
    {
        string sType = pEvent.GetParam<string>(0);
        // Only downloads of type "xml" trigger a reload.
        if (sType == "xml")
        {
            ReloadXml();
        }
    }
}
