/*
 * A single Unity component that owns one recorder and one playback device, drives playback every
 * frame and periodically writes a checkpoint of the battle being recorded to a file. Instance
 * finds or creates that object and keeps it across scene loads. Awake subscribes to three events.
 * When a battle save finishes, the checkpoint file is deleted. At login, a leftover checkpoint
 * whose attacker is the logged-in player is sent to the server as an unfinished replay and deleted
 * once the server reports success. On a map change to normal mode, the watch-replay button is
 * removed if the server settings disable watching.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Collections;
using LitJson;
using System.Text.RegularExpressions;

public class ReplaySystem : MonoBehaviour
{
    //----------------------------- CONSTANTS -----------------------------//

    public const string REPLAY_SYSTEM_VERSION = "0.3";

    //----------------------------- VARIABLES -----------------------------//

    private static ReplaySystem INSTANCE = null;

    /// <summary>
    /// Recording time of the last checkpoint, reset to 0 whenever a level loads.
    /// </summary>
    private float m_fLastSavedCheckpointTime = 0f;

    private ReplayPlaybackDevice m_pPlaybackDevice = null;
    private ReplayVCR m_pVCR = null;

    //-------------------------- ENCAPSULATION ---------------------------//

    public static ReplaySystem Instance
    {
        get
        {
            if (INSTANCE == null)
            {
                // An instance already in the scene is used before a new one is created.
                ReplaySystem pReplaySystemObj = FindObjectOfType<ReplaySystem>();

                if (pReplaySystemObj == null)
                {
                    GameObject pObj = new GameObject("Replay System");
                    pReplaySystemObj = pObj.AddComponent<ReplaySystem>();
                }

                INSTANCE = pReplaySystemObj;

                // Keeps the single instance alive across scene loads, so recording and playback
                // state survive them.
                DontDestroyOnLoad(INSTANCE.gameObject);
            }

            return INSTANCE;
        }
    }

    public bool IsFinished
    {
        get
        {
            return m_pPlaybackDevice.IsFinished;
        }
    }

    public bool IsPlaying
    {
        get
        {
            return m_pPlaybackDevice.IsPlaying;
        }
    }

    public bool IsRecording
    {
        get
        {
            return m_pVCR.IsRecording;
        }
    }

    public ReplayPlaybackDevice ReplayPlayer
    {
        get
        {
            return m_pPlaybackDevice;
        }
    }

    public ReplayVCR ReplayRecorder
    {
        get
        {
            return m_pVCR;
        }
    }

    /// <summary>
    /// Read from the server settings on every access rather than cached.
    /// </summary>
    private float CHECKPOINT_INTERVAL
    {
        get
        {
            return WebServiceHandler.GetInstance().m_ServerDefs.GetReplayCheckpointInterval();
        }
    }

    //---------------------------- METHODS ------------------------------//

    public void Awake()
    {
        m_pVCR = new ReplayVCR();
        m_pPlaybackDevice = new ReplayPlaybackDevice();

        // These subscriptions are released in OnDestroy.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnMapChange, OnMapChange);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnLogin, OnLogin);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBattleFinishSave, OnBattleFinishSave);
    }

    public void InitializeRecording(ReplayRecording pRecording)
    {
        m_pPlaybackDevice.InitializeReplay(pRecording);
    }

    public void OnDestroy()
    {
        RenrenorTriggerManager.RemoveEvent(this);
    }

    public void OnLevelWasLoaded(int level)
    {
        m_fLastSavedCheckpointTime = 0f;
    }

    public void Update()
    {
        if (IsPlaying)
        {
            m_pPlaybackDevice.UpdateReplay();
        }

		//Only save a replay checkpoint when the player is recording AND the battle started/Match making finished
		float fElapsedTime = Mathf.Abs(ReplayRecorder.CurrentRecordingTime - m_fLastSavedCheckpointTime);
		// The absolute difference still counts distance if the recording time falls below the last
		// checkpoint time. With an interval of 30, a last checkpoint at 40 and a current time of
		// 75, the gap is 35, so a save starts.
		if(IsRecording
		   && BattleInspector.GetInstance().IsBattleStarted()
		   && fElapsedTime > CHECKPOINT_INTERVAL)
		{
			StartCoroutine(SaveCheckpoint());
			// Set as soon as the save starts, not when it ends, so the following frames do not
			// start another save while this one runs.
			m_fLastSavedCheckpointTime = ReplayRecorder.CurrentRecordingTime;
		}
	}

	protected void RemoveWatchButton()
    {
        if ((WebServiceHandler.GetInstance() != null) &&
            (WebServiceHandler.GetInstance().m_ServerDefs != null))
        {
            bool bEnableReplay = WebServiceHandler.GetInstance().m_ServerDefs.IsReplayEnabledWatch();
            if (!bEnableReplay)
            {
                // The button is found by object name.
                GameObject btnWatchReplay = GameObject.Find("m_pLastReplay");
                if (btnWatchReplay != null)
                {
                    Destroy(btnWatchReplay);
                }
            }
        }
    }

    protected void Start()
    {
        RemoveWatchButton();
    }

    private IEnumerator SaveCheckpoint()
    {
        ReplayRecording pRecording = ReplayRecorder.GenerateRecordingCheckpoint();
        // The yields spread generating, compressing and writing the checkpoint over three frames.
        yield return null;
        string pCompressedRecording = pRecording.ToCompressedJson();
        yield return null;
        FileManager.SaveFile("ReplayCheckpoint.dat", pCompressedRecording);
    }

    protected void OnBattleFinishSave(RenrenorTriggerEvent pEvent)
    {
        // The finished battle's checkpoint is no longer needed.
        FileManager.DeleteFile("ReplayCheckpoint.dat");
    }

    protected void OnLogin(RenrenorTriggerEvent pEvent)
    {
        string pRecordingString = FileManager.LoadFile("ReplayCheckpoint.dat");
        // No checkpoint file means there is nothing to send.
        if (pRecordingString == null)
        {
            return;
        }
        ReplayRecording recording = new ReplayRecording();
        recording.FromCompressedJson(pRecordingString);

        PlayerInfo attackerInfo = new PlayerInfo();
        attackerInfo.FromJson(recording.m_sAttackerInfoJson);
        // Only the attacker's own unfinished battle is sent to the server.
        if (Player.GetInstance().GetData().GetId() == attackerInfo.GetId())
        {
            WebServiceHandler.GetInstance().UpdateAttackReplay(recording.m_iBattleId, pRecordingString, "native_unfinished",
                                                (int passed, string act, string result, JsonObjectHelper resultJson) =>
                                                {
                                                    // On failure the file is kept, so the next login
                                                    // tries the upload again.
                                                    if (passed == 1)
                                                    {
                                                        FileManager.DeleteFile("ReplayCheckpoint.dat");
                                                    }
                                                });
        }
    }

    protected void OnMapChange(RenrenorTriggerEvent pEvent)
    {
        int iMapID = pEvent.GetParam<int>(0);
        if (iMapID == (int)GameMode.NORMAL)
        {
            RemoveWatchButton();
        }
    }
}
