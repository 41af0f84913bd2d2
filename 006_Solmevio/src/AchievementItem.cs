/*
 * A list row for a quest or achievement. The setters fill in the title, description, reward sprite
 * and amount, progress and group icon. SetReward must run before a collect, because
 * ShowResourceFull reads m_eResource and m_iRewardValue. SetId must also run first, because m_iId
 * is the id sent to the server. Pressing Collect either sends the request at once or, when the
 * reward would overflow the player's cap, shows a Yes/Cancel popup whose Yes sends the same
 * request. The server response goes to AchieveController and AchievementsPopup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/*
 *  AchievementItem
 *  
 *  This class inherits from UIListItemContainer  -> It's the base prototype for each item shown on the UIScrollList
 *  or in a more genric way, the UIListItemContainer.
 * 
 */
public class AchievementItem : UIListItemContainer, IPoolObject
{
    /// <summary>
    /// Picks the layout in SetItemType: a Quest hides the icon, moves the info block to x=0 and
    /// widens the description by 50. An Achievement shows the icon and moves the info block to
    /// x=50.
    /// </summary>
    public enum AchieveItemType
    {
        Quest,
        Achievement
    }

    [SerializeField] protected GameObject m_InfoItems;
    [SerializeField] protected UISimpleSprite m_spriteResource;
    [SerializeField] protected SimpleSprite m_spriteAchieveIcon;
    [SerializeField] protected SpriteText m_lblRewardValue;
	[SerializeField] protected SpriteText m_lblTitle;
    [SerializeField] protected SpriteText m_lblDescription;
    [SerializeField] protected SpriteText m_lblProgressStatus;
    [SerializeField] protected UIProgressBar m_progressAchieve;
    [SerializeField] protected GameObject m_RewardsInfo;
    [SerializeField] protected UIButton m_btnCollect;
    [SerializeField] protected AutoSpriteControlBase m_spriteBackground;
    [SerializeField] protected UISimpleSprite m_spriteChecked;
    protected EncodedInt m_iRewardValue;
    protected EncodedInt m_iGoal;
    /// <summary>
    /// Sprite state index chosen in SetReward (0 gem, 1 thorium, 2 oil), reapplied in OnEnable so a
    /// re-enabled row shows the right resource sprite.
    /// </summary>
    protected EncodedInt m_iState = (EncodedInt)0;
    protected EncodedInt m_iId;
    protected AchievementDefs.GROUP_TYPE m_eGroup;

    public bool m_bIsRecommended;
    /// <summary>
    /// Resource the reward pays into. ShowResourceFull uses it to pick which cap to test.
    /// </summary>
    public RESOURCE_TYPE m_eResource;

    /// <summary>
    /// Original description width captured in Awake. SetQuest and SetAchievement compute from it,
    /// so repeated calls don't add 50 again and again.
    /// </summary>
    protected float m_fStartDescriptionMaxWidth;

    private IPool m_pool;
    #region IPoolObject Implementation
    /// <summary>
    /// The pool hooks do nothing, so a reused row keeps whatever the setters last wrote.
    /// </summary>
    public void OnSpawn()
    {

    }

    public void OnDespawn()
    {

    }

    public void OnDespawnIn(float fTime)
    {
    }

    public IPool PoolOwner
    {
        get { return m_pool; }
        set { m_pool = value; }
    }


    #endregion
    protected override void Awake()
    {
        base.Awake();
        if (m_lblDescription != null)
        {
            m_fStartDescriptionMaxWidth = m_lblDescription.maxWidth;
        }
    }

    public void Start()
    {
        // Registers the base click handler. RecommendedItem declares its own Start that registers
        // its handler instead.
        m_btnCollect.SetInputDelegate(OnClickCollect);
    }

    new public void OnEnable()
    {
        base.OnEnable();
        // Applies the sprite state only in play mode.
        if (Application.isPlaying)
        {
            m_spriteResource.SetState((int)m_iState);
        }
    }

    public void SetId(int iId)
    {
        // The id is stored in two places: the base click handler sends m_iId, and RecommendedItem
        // reads it back from the button's Data.
        m_btnCollect.Data = iId;
        m_iId = iId;
    }

    public int GetId()
    {
        return m_iId;
    }


    #region response handlers
    /// <summary>
    /// Callback of CollectAchievementReward. When passed is 0, the button is re-enabled so the
    /// player can retry. Any other value is forwarded to AchieveController, then the row is marked
    /// completed and the achievements popup is told which row collected.
    /// </summary>
    private void OnCollectRewardResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        bool bSucceed = false;
        if (passed == 0)
        {
            SetCollectEnabled(true);
        }
        else
        {
            AchieveController.GetInstance().OnCollectRewardResponse(passed, act, result, resultJson);
            bSucceed = true;
        }

        if (bSucceed)
        {
            // Check if the achievement/quest has been definitely completed
            SetCompleted();

            AchievementsPopup popupAchieve = UIPopupManager.GetPopup<AchievementsPopup>(false);
            popupAchieve.OnRewardCollected(this);
        }
    }
    #endregion

    /**
	// -> SETTERS AND GETTERS
	 */
    #region Set/Get Methods
    public void SetTitle(string sTitle)
    {
        if (m_lblTitle != null)
            m_lblTitle.Text = sTitle;
    }

    public void SetDescription(string sDescription)
    {
        if (m_lblDescription != null)
            m_lblDescription.Text = sDescription;
    }

    public void SetReward(AchievementDefs.REWARD_TYPE eType, int iRewardVal)
    {
        // Stays 0 for reward types not listed. Those show the gem sprite, while m_eResource keeps
        // its previous value.
        int iIndex = 0;
        switch (eType)
        {
            case AchievementDefs.REWARD_TYPE.GEM:
                m_eResource = RESOURCE_TYPE.Cash;
                iIndex = 0;
                break;

            case AchievementDefs.REWARD_TYPE.THORIUM:
                m_eResource = RESOURCE_TYPE.Thorium;
                iIndex = 1;
                break;

            case AchievementDefs.REWARD_TYPE.OIL:
                m_eResource = RESOURCE_TYPE.Nano;
                iIndex = 2;
                break;
        }

        m_iState = iIndex;
        if (m_spriteResource != null)
        {
            // Runs the sprite's Start before SetState so the state can be applied even when the
            // row is filled in before the sprite has started.
            m_spriteResource.Start();
            m_spriteResource.SetState(iIndex);
        }
        if (m_lblRewardValue != null)
        {
            // The <Value> token of the localized template is replaced with the thousand-formatted
            // amount.
            m_lblRewardValue.Text = Lokaki.GetText("Achievements_Item_Reward").Replace("<Value>", UtilityScript.ThousandFormat(iRewardVal));
        }
        // Raw amount kept for ShowResourceFull and GetRewardValue.
        m_iRewardValue = iRewardVal;
    }

    void SetRewardIcon()
    {

    }
  
    public void SetItemType(AchieveItemType eType)
    {
        switch (eType)
        {
            case AchieveItemType.Quest:
                SetQuest();
                break;
            case AchieveItemType.Achievement:
                SetAchievement();
                break;
        }
    }

    void SetQuest()
    {
        if (m_spriteAchieveIcon != null)
            m_spriteAchieveIcon.gameObject.SetActive(false);
        if (m_InfoItems != null)
            m_InfoItems.transform.localPosition = new Vector3(0, 0, m_InfoItems.transform.localPosition.z);
        if (m_lblDescription != null)
            m_lblDescription.maxWidth = m_fStartDescriptionMaxWidth + 50.0f;
    }

    void SetAchievement()
    {
        if (m_spriteAchieveIcon != null)
            m_spriteAchieveIcon.gameObject.SetActive(true);
        if (m_InfoItems != null)
            m_InfoItems.transform.localPosition = new Vector3(50.0f, 0, m_InfoItems.transform.localPosition.z);
        if (m_lblDescription != null)
            m_lblDescription.maxWidth = m_fStartDescriptionMaxWidth;
    }
    
    public void SetQuestGoal(int iValue)
    {
        m_iGoal = iValue;

    }

    /// <summary>
    /// Bar value is progress over goal, for example 30 and 120 give 0.25, and the label reads the
    /// two formatted numbers joined by a slash.
    /// </summary>
    public void SetQuestProgress(int iProgress, int iGoal)
    {
        float fPercentage = ((float)iProgress/(float)iGoal);
        m_lblProgressStatus.Text = UtilityScript.ThousandFormat(iProgress) + "/" + UtilityScript.ThousandFormat(iGoal);
        m_progressAchieve.Value = fPercentage;
    }

    /// <summary>
    /// True restores the normal state, the Collect text and a white default color. False disables
    /// the button and shows the cooldown text without touching the color.
    /// </summary>
    public void SetCollectEnabled(bool bValue)
    { 
        if(m_btnCollect!=null)
        {
            if(bValue)
            {
                m_btnCollect.Text = Lokaki.GetText("Common_Collect");
                m_btnCollect.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                m_btnCollect.SetDefaultColor(Color.white);
            }
            else
            {
                m_btnCollect.Text = Lokaki.GetText("Common_Collect_Cooldown");
                m_btnCollect.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            }
        }
        
    }

    void SetRewardEnabled(bool bEnable)
    {
        if(m_RewardsInfo!=null)
        {
            m_RewardsInfo.gameObject.SetActive(bEnable);
        }
    }

    /// <summary>
    /// Passing false brings back the bar, reward info and unchecked state, but the status label
    /// keeps the completed text until SetQuestProgress writes it again.
    /// </summary>
    public void SetCompleted(bool bComplete = true)
    {
        if( bComplete )
        {
            SetRewardEnabled(false);
            m_progressAchieve.gameObject.SetActive(false);
            if((bool)m_spriteChecked)
            {
                m_spriteChecked.gameObject.SetActive(true);
            }
            m_lblProgressStatus.Text = Lokaki.GetText("Achievements_Item_Completed");
        }
        else
        {
            if((bool)m_spriteChecked)
            {
                m_spriteChecked.gameObject.SetActive(false);
            }
            m_progressAchieve.gameObject.SetActive(true);
            SetRewardEnabled(true);
        }

    }

    /// <summary>
    /// The icon path comes from the group and the enabled flag. When Resources.Load finds no
    /// texture, the icon is hidden rather than left with an old texture.
    /// </summary>
    public void SetGroupType( AchievementDefs.GROUP_TYPE eType, bool bEnabled = true )
    {
        string path = string.Empty;
        // Load texture
        path = AchieveEnumToPath(eType, bEnabled);
        Texture2D achieveIcon = Resources.Load(path) as Texture2D;
        if ( achieveIcon != null ) 
        {
            m_spriteAchieveIcon.gameObject.SetActive(true);
            m_spriteAchieveIcon.SetTexture(achieveIcon);
        }
        else
        { 
            m_spriteAchieveIcon.gameObject.SetActive(false); 
        }
    }

    public void SetBackgroundColor( Color pColor ) 
    {
        if( m_spriteBackground != null ) 
            m_spriteBackground.Color = pColor;
    }
    #endregion
    /*
     * -> Collect button is pressed by player.
     * 
     **/

	#region Button Callbacks
    void OnClickCollect(ref POINTER_INFO ptr)
    {
        // Reacts only to the press event. When the reward fits, the button is disabled before the
        // request, so further presses can't send a second one while it is pending.
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);
            if(ShowResourceFull() == false)
            {
                m_btnCollect.SetControlState(UIButton.CONTROL_STATE.DISABLED);
                WebServiceHandler.GetInstance().CollectAchievementReward(m_iId, OnCollectRewardResponse);
            }
        }
    }

    /// <summary>
    /// Yes action of the partial-collect popup. It sends the request that ShowResourceFull held
    /// back.
    /// </summary>
    protected void OnConfirmCollect()
    {
        VelsaniaAudioList.GetInstance().Play("UI_Collect_Reward", 0f);
        m_btnCollect.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        WebServiceHandler.GetInstance().CollectAchievementReward(m_iId, OnCollectRewardResponse);
    }

    #endregion
    /**
	 * STRING CONVERSIONS
	 * 
	 * */

	#region String Conversions
	IEnumerator SetResourceIcon()
	{
        yield return null;
	}

    string AchieveEnumToPath(AchievementDefs.GROUP_TYPE eType, bool bEnabled = true)
    {
        return DorvenexUtility.GetAchievementIconPath(eType, bEnabled);
    }
#endregion

    public AutoSpriteControlBase GetResourceIcon()
    {
        return m_spriteResource;
    }

    public int GetRewardValue()
    {
        return m_iRewardValue;
    }


    /// <summary>
    /// SetCollectEnabled(false) sets the cooldown text first. This line then replaces it with the
    /// red not-enough label.
    /// </summary>
    public void SetFull()
    {
        SetCollectEnabled(false);
        if(m_btnCollect)
        {
            m_btnCollect.Text = Defs.GUI_LIGHT_RED_COLOR + Lokaki.GetText("Dojo_Not_Enough_Cash_Label");
        }
    }

    /// <summary>
    /// Returns true when the reward won't fit, and records the amount to collect on
    /// AchieveController. Cap is free space for Thorium or Nano and stays -1 for Cash, so Cash
    /// never blocks. Example: maximum 10000, held 9200, reward 1500 gives cap 800. Since 1500 &gt;
    /// 800, the popup reports 700 that won't fit, LastRewardAmountToCollect becomes 800, and true
    /// stops the click handler from sending. With a reward of 500 it returns false and records 500.
    /// A full store gives cap 0, so any positive reward asks first.
    /// </summary>
    protected bool ShowResourceFull()
    {
        int cap = -1;
        RESOURCE_TYPE eType = RESOURCE_TYPE.Undefined;
        int iResourceQuantity = -1;
        if(m_eResource == RESOURCE_TYPE.Thorium)
        {
            cap = Player.GetInstance().GetData().GetMaximumThorium() - Player.GetInstance().GetData().GetThorium();
            eType = RESOURCE_TYPE.Thorium;
        }
        else if( m_eResource == RESOURCE_TYPE.Nano )
        {
            cap = Player.GetInstance().GetData().GetMaximumNano() - Player.GetInstance().GetData().GetNano();
            eType = RESOURCE_TYPE.Nano;
        }
        if(m_iRewardValue > cap && cap >=0 )
        {
            if( m_eResource != RESOURCE_TYPE.Cash )
            {
                Color resourceColor;
                GenericPopup popup = GenericPopup.Spawn();
                if( popup != null )
                {
                    resourceColor = DorvenexUtility.GetResourceColor(m_eResource);
                    iResourceQuantity = m_iRewardValue - cap;
                    // Amount and resource name are wrapped in the resource color and closed with
                    // [#]. Cancel passes null, so declining only closes the popup and the button
                    // stays enabled.
                    popup.ShowYesCancel(
                        Lokaki.GetText("Label_Info"), 
                        Lokaki.GetText("Achievement_Item_RewardExceedsOnlyPartial").Replace("<Value>", resourceColor + UtilityScript.ThousandFormat(iResourceQuantity) + "[#]").Replace("<Resource>", resourceColor + DorvenexUtility.ResourceTypeToString(eType) + "[#]"),
                        this.OnConfirmCollect,
                        null);
                }
                // Set even when no popup could be spawned. True is still returned, so nothing is
                // sent in that case.
                AchieveController.GetInstance().LastRewardAmountToCollect = cap;
            }
            return true;
        }
        AchieveController.GetInstance().LastRewardAmountToCollect = m_iRewardValue;
        return false;
        
    }
    #region UIListItemContainer Methods
    /// <summary>
    /// Drops the serialized references after the base teardown.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        {
            m_InfoItems = null;
            m_spriteResource = null;
            m_spriteAchieveIcon = null;
            m_lblRewardValue = null;
            m_lblTitle = null;
            m_lblDescription = null;
            m_lblProgressStatus = null;
            m_progressAchieve = null;
            m_RewardsInfo = null;
            m_btnCollect = null;
            m_spriteBackground = null;
            m_spriteChecked = null;
        }
    }
    #endregion
}
