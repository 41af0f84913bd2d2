/*
 * Shows one quest as a list row: SetQuestData copies title, progress, rewards and a completed or
 * collected state into whichever UI parts are assigned, and each enable re-reads the stored quest
 * and subscribes to quest trigger events so that progress, completion or collection of the same
 * quest id refreshes the row. One button serves as either the shortcut or the collect action,
 * depending on state. Collecting first checks reward space, then hides the button and shows a
 * loading indicator until the request's callback. Rows are pooled container items, so GetSize and
 * GetAlignment report layout from the background sprite or the overall label, and Despawn hands
 * the row back to its pool or destroys it.
 */
using UnityEngine;

public class QuestDataView : AutoReferenceMonoBehaviour, IContainerItem, IPoolObject {

    // Serialize
    [SerializeField]
    protected UISimpleSprite m_spriteBackground;
    [SerializeField]
    protected SpriteText m_labelTitle;
    [SerializeField]
    protected SpriteText m_labelProgress;
    [SerializeField]
    protected SpriteText m_labelOverall;
    [SerializeField]
    protected UIProgressBar m_barProgress;
    [SerializeField]
    protected SpriteText m_labelCompleted;
    [SerializeField]
    protected UIButton m_buttonCollect;
    [SerializeField]
    protected UISimpleSprite m_spriteCollected;

    [SerializeField]
    [Header("Rewards:")]
    protected RewardInfoContainerView m_pRewardInfoContainerView;

    // Protected Variables
    protected QuestData m_pQuestData;
    /// <summary>
    /// Set through PoolOwner by the pool that spawned this row; while it is null, Despawn destroys
    /// the object instead.
    /// </summary>
    private IPool m_pool;  

    protected void Awake()
    {
        if (m_buttonCollect != null)
        {
            // Registers the loading indicator with LoadingUtility at the collect button's
            // transform and local position, once per object, before SetLoadingVisible toggles it
            // during collection.
            LoadingUtility.InitSprite(this, m_buttonCollect.GetTransform(), m_buttonCollect.GetTransform().localPosition);
        }
    }

    protected void OnEnable()
    {
        // Subscribing before RefreshData means a pooled row that is re-enabled with an old quest
        // shows current values and then follows later changes; OnDisable drops the subscriptions,
        // so hidden rows ignore events.
        SetTriggersEnabled(true);
        RefreshData();
    }

    protected void OnDisable()
    {
        SetTriggersEnabled(false);
    }

    protected void OnClickAction()
    {
        // Does nothing until a quest has been set. Otherwise a completed quest collects, an
        // incomplete one with a shortcut runs it, and one without a shortcut just re-reads its
        // data.
        if (m_pQuestData != null)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            if (m_pQuestData.IsCompleted())
            {
                OnClickCollect();
            }
            else if (m_pQuestData.HasShortcut())
            {
                m_pQuestData.ExecuteShortcut();
            }
            else
            {
                RefreshData();
            }
        }
    }

    protected void OnClickCollect()
    {
		if (m_pRewardInfoContainerView != null) {
			// DoRequestCollect runs only as the callback of the space check, and never when the
			// row has no reward view.
			DorvenexUtility.VerifySpaceForRewards(m_pRewardInfoContainerView.GetRewardInfo(), DoRequestCollect);
		}
    }
    
    protected void DoRequestCollect()
    {
        // The button is hidden while the request is pending so it cannot start a second request. A
        // failed request brings it back; on success it stays hidden until a refresh applies the
        // collected look.
        SetLoadingVisible(true);
        if (m_buttonCollect != null)
        {
            m_buttonCollect.gameObject.SetActive(false);
        }

        m_pQuestData.RequestCollect((bool bPassed) =>
        {
            SetLoadingVisible(false);
            if (!bPassed && m_buttonCollect != null)
            {
                m_buttonCollect.gameObject.SetActive(true);
            }
        });
    }

    public QuestData GetQuestData()
    {
        return m_pQuestData;
    }

    public void SetQuestData(QuestData pQuestData)
    {
        if (pQuestData != null)
        {
            bool bSameQuest = false;
            // bSameQuest is true when the incoming quest has the same id as the
            // one already shown, so title and rewards are rebuilt only when the row switches to
            // another quest.
            if (m_pQuestData != null && m_pQuestData.GetId() == pQuestData.GetId())
            {
                bSameQuest = true;
            }

            string sTitle = pQuestData.GetDescription(true);
            int iProgress = pQuestData.GetProgress();
            int iGoal = pQuestData.GetGoal();
            bool bCompleted = pQuestData.IsCompleted();
            bool bCollected = pQuestData.IsCollected();

            // Only change the data if it's not the same as the old one, 
            // this allows us to animate the progress stuff.
            if (false == bSameQuest)
            {
                SetTitle(sTitle);

				if (m_pRewardInfoContainerView != null) {
					m_pRewardInfoContainerView.SetRewards (pQuestData.GetRewards());
				}
            }

            // Progress, labels and view state are applied on every call, even for the same quest,
            // so repeated refreshes update them in place.
            SetProgressBar(pQuestData.GetProgressPercentage());
            SetProgressLabel(iProgress, iGoal);
            SetOverallProgress(sTitle, iProgress, iGoal);
            SetViewState(bCompleted, bCollected);
            // An incomplete quest's button is usable only when the quest has a shortcut. A
            // completed quest's button is always usable, which also covers the collected case
            // where SetViewState has hidden it.
            if (!bCompleted)
            {
                SetActionEnabled(pQuestData.HasShortcut());
            }
            else
            {
                SetActionEnabled(true);
            }
        }

        // Stored even when null, which clears the row's quest without touching its widgets. After
        // that, RefreshData does nothing and both OnClickAction and OnQuestChanged ignore the row.
        m_pQuestData = pQuestData;
    }

    public void RefreshData()
    {
        SetQuestData(m_pQuestData);
    }

    public void SetTitle(string sText)
    {
        if (m_labelTitle != null)
        {
            m_labelTitle.Text = sText;
        }
    }

    public void SetProgressLabel(int iCurrent, int iTotal)
    {
        if (m_labelProgress != null)
        {
            // Replaces the <CharAmount> and <MaxAmount> placeholders in the localized text with
            // thousand-formatted numbers.
            string sText = Lokaki.GetText("Completion_X_of_Y").Replace("<CharAmount>", UtilityScript.ThousandFormat(iCurrent)).Replace("<MaxAmount>", UtilityScript.ThousandFormat(iTotal));
            m_labelProgress.Text = sText;
        }
    }

    public void SetOverallProgress(string sTitle, int iCurrent, int iTotal)
    {
        if (m_labelOverall != null)
        {
            // Fills the <Quest>, <Progress> and <Goal> placeholders of the localized text; the
            // title is the description that SetQuestData passes in.
            string sText = Lokaki.GetText("Quest_Descriptions").Replace("<Quest>", sTitle).Replace("<Progress>", UtilityScript.ThousandFormat(iCurrent)).Replace("<Goal>", UtilityScript.ThousandFormat(iTotal));
            m_labelOverall.Text = sText;
        }
    }

    public void SetProgressBar(float fProgress)
    {
        if (m_barProgress != null)
        {
            m_barProgress.Value = fProgress;
        }
    }

    public void SetViewState(bool bCompleted, bool bCollected)
    {
        // Maps the two flags to one of three looks. Collected shows the completed label and
        // collected sprite and hides the button. Completed but not collected shows the button as
        // Collect. Otherwise the button reads Shortcut and the progress label and bar are shown.
        // Each widget that is not chosen is explicitly hidden, so a reused row keeps no parts of
        // its previous state.
        bool bCollectReward = false;
        bool bActive = false;
        bool bProgress = false;
        bool bProgressBar = false;
        bool bDone = false;
        bool bCollectedActive = false;

        if (bCollected)
        {
            bDone = true;
            bCollectedActive = true;
        }
        else
        {
            if (bCompleted && !bCollected)
            {
                bCollectReward = true;
                bActive = true;
            }
            else
            {
                bActive = true;
                bProgress = true;
                bProgressBar = true;
            }
        }

        if (m_buttonCollect != null)
        {
            m_buttonCollect.gameObject.SetActive(bActive);
            if (bActive && m_buttonCollect.spriteText != null)
            {
                string sText;
                if (bCollectReward)
                {
                    sText = Lokaki.GetText("Button_Collect"); // Collect
                }
                else
                {
                    sText = Lokaki.GetText("Quests_Shortcut"); // Shortcut
                }
                m_buttonCollect.spriteText.Text = sText;
            }
        }

        if (m_spriteCollected != null)
        {
            m_spriteCollected.gameObject.SetActive(bCollectedActive);
        }

        if (m_labelProgress != null)
        {
            m_labelProgress.gameObject.SetActive(bProgress);
        }

        if (m_barProgress != null)
        {
            m_barProgress.gameObject.SetActive(bProgressBar);
        }

        if (m_labelCompleted != null)
        {
            m_labelCompleted.gameObject.SetActive(bDone);
        }
    }

    public void SetSpectialBackground()
    {
        if (m_spriteBackground != null)
        {
            m_spriteBackground.SetToggleState( m_spriteBackground.States.Length - 1, false );//Special Quest is the last background 
        }
    }

    public void SetIndex(int iIndex)
    {
        if (m_spriteBackground != null)
        {
            // Background states cycle over all states but the last. Example: with 4 states the
            // divisor is 3, so indices 0,1,2,3,4 give states 0,1,2,0,1, and state 3 stays reserved
            // for SetSpectialBackground.
            int toggleState = (iIndex % (m_spriteBackground.States.Length - 1)); //Don't touch the special quest state.
            m_spriteBackground.SetToggleState(toggleState, false);
        }
    }

    public void SetActionEnabled(bool bEnabled)
    {
        if (m_buttonCollect != null)
        {
            m_buttonCollect.SetControlEnabled(bEnabled);
        }
    }

    protected void SetLoadingVisible(bool bVisible)
    {
        LoadingUtility.SetVisible(this, bVisible);
    }

    protected void SetTriggersEnabled(bool bEnabled)
    {
        if (bEnabled)
        {
            // All three events share one handler, which filters by quest id.
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnQuestProgress, OnQuestChanged);
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnQuestCompleted, OnQuestChanged); 
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnQuestCollected, OnQuestChanged); 
        }
        else
        {
            // Removal passes this instance rather than each event and handler.
            RenrenorTriggerManager.RemoveEvent(this);
        }
    }

    protected void OnQuestChanged(RenrenorTriggerEvent pEvent)
    {
        // The event's first parameter is read as the changed quest, and events for other quest ids
        // are ignored. A collection event also plays the reward animation, after the refresh has
        // switched the row to its collected look.
        QuestData pQuestData = pEvent.GetParam<QuestData>(0);
        if (pQuestData != null && GetQuestData() != null && pQuestData.GetId() == GetQuestData().GetId())
        {
            RefreshData();
            if (pEvent.GetEventType() == RenrenorTriggerManager.EVENT.OnQuestCollected)
            {
                AnimateRewards();
            }

        }
    }

    // IContainerItem Methods
    public ContainerAlignment.Alignment_Type GetAlignment(int axis)
    {
        // Layout comes from the background sprite, or from the overall label when there is no
        // background; without either, the row reports Right alignment and zero size.
        if (m_spriteBackground != null)
        {
            return m_spriteBackground.GetAlignment(axis);
        }
        else if (m_labelOverall != null)
        {
            return m_labelOverall.GetAlignment(axis);
        }

        return ContainerAlignment.Alignment_Type.Right;
    }

    public Vector3 GetSize()
    {
        if (m_spriteBackground != null)
        {
            return m_spriteBackground.GetSize();
        }
        else if (m_labelOverall != null)
        {
            return m_labelOverall.GetSize();
        }
        return Vector3.zero;
    }

    public SpriteText GetLabeLTitle()
    {
        return m_labelTitle;
    }
    public UIButton GetButtonCollect()
    {
        return m_buttonCollect;
    }
    public virtual void OnSpawn() { }
    /// <summary>
    /// Deactivating on despawn also runs OnDisable, which drops the event subscriptions.
    /// </summary>
    public virtual void OnDespawn() { gameObject.SetActive(false); }
    public virtual void OnDespawnIn(float fTime) { }

    public IPool PoolOwner
    {
        get { return m_pool; }
        set { m_pool = value; }
    }

    /** Despawn this object from it's pool. */
	public void Despawn()
	{
		// Returns the row to the pool that owns it, or destroys it when no pool was assigned.
		if( PoolOwner != null )
		{
			PoolOwner.Despawn(gameObject);
		}
		else
		{
			GameObject.Destroy(gameObject);
		}
	}


    public void AnimateRewards()
    {
        if (m_pRewardInfoContainerView != null)
        {
            m_pRewardInfoContainerView.AnimateRewards();
        }
    }

    GameObject IContainerItem.gameObject
    {
        // Exposes the component's own gameObject to container code that holds the row as an
        // IContainerItem.
        get { return gameObject; }
    }
}
