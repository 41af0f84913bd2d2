/*
 * A row in the research center list that shows one unit's name, level, research time, price and
 * portrait, and reports taps to the open ResearchCenterPopup by list position and unit ID. Setters
 * fill the labels and store the level, ID and position that click handling and getters read back.
 * The info button shrinks the row to zero width with input locked, then opens or toggles the
 * shared TrainPopupItemFlipped card, which unlocks input again. FlipShrinkShow plays the reverse
 * scale, and GetSprites caches every colorable child for the alpha fade.
 */
using UnityEngine;

public class ResearchCenterPopupItem : UIListItemContainer
{
  private const float BAR_Y_POS = 17f;
  private const float BAR_X_POS = 35f;

  private const float LABEL_LEFT_X_POS = 50f;
  private const float LABEL_RIGHT_X_POS = 17f;

  private const float LABEL_Y_POS = 50.0f; 

	//Public variables
	public SpriteText m_labelUnitName;
	public SpriteText m_labelTimeToResearch;
	public SpriteText m_labelPriceToResearch;
	public SpriteText m_labelLevel;
  public SpriteText m_labelUpgradeText;

	[SerializeField]
	protected SimpleSprite m_spriteUnitImage;
  public ResourceIcon m_spriteOilIcon;
	public UISimpleSprite m_spriteTimeIcon;

	[SerializeField]
	protected UISimpleSprite m_buttonUnit;
	[SerializeField]
	protected SpriteRoot m_imgSelectedSprite;

	public GameObject m_gNotFlippedGroup;

  public GameObject m_gButton;

	//Temporal variables
	private int m_iUnitLevel;
	private int m_iUnitID;
	private int m_iUnitIndexPosition;

	private bool m_bIsCardFlipped;
  private bool m_bCanUpdateList = true;

	//Working variables
	protected IColorable[] m_vSprites;

	//Starts and Awakes
	protected override void Awake()
	{
		base.Awake();
		if (m_imgSelectedSprite != null)
		{
			m_imgSelectedSprite.gameObject.SetActive(false);
		}
	}

	public override void Start()
	{
		base.Start();
		// Registers the tap handler only in play mode, so nothing is wired while the component
		// runs in the editor.
		if (Application.isPlaying)
		{
			if (m_buttonUnit != null)
			{
				m_buttonUnit.SetInputDelegate(OnInputBackground);
			}
		}

	}

	/// <summary>
	/// Casts the stored numeric ID back to an EnemyType; it is only meaningful after SetUnitID.
	/// </summary>
	public EnemyType GetUnityType()
	{
		return (EnemyType)m_iUnitID;
	}

	public void SetUnitName(string sName)
	{
		m_labelUnitName.Text = sName;
	}

	public void SetTimeToResearch(string sTime)
	{
		m_labelTimeToResearch.Text = sTime;
	}

  public void SetPriceResourceIcon(RESOURCE_TYPE eType)
  {
    if (m_spriteOilIcon)
    {
      // Undefined hides the icon instead of showing a default resource. Any other type shows it
      // and passes the type to the icon.
      if(eType == RESOURCE_TYPE.Undefined)
      {
        m_spriteOilIcon.gameObject.SetActive(false);
      }
      else
      {
        m_spriteOilIcon.gameObject.SetActive(true);
        m_spriteOilIcon.SetResourceState(eType);
      }
    }
	}

	public void SetPriceToResearch(string sPrice)
	{
		m_labelPriceToResearch.Text = sPrice;
	}

	public void SetUnitImage(EnemyType eType)
	{
		if (m_spriteUnitImage != null)
		{
			string assetPath = DorvenexUtility.GetEnemyPath(eType, DorvenexBundles.RENDER_MODE.RENDER_BUSTO);
			Texture2D vTexture2D = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, assetPath);
			m_spriteUnitImage.LoadAssetTexture(assetPath, vTexture2D);
		}
	}

	public void SetUnitID(int iUnitNumID)
	{
		m_iUnitID = iUnitNumID;
	}

	public  void SetLevel(int iLevel, string sLevel)
	{
    // The localized text is expected to hold a "<Level>" token, which the display string replaces.
    // The numeric level is stored separately for GetUnitLevel.
    m_labelLevel.Text = Lokaki.GetText(16).Replace("<Level>", sLevel);
		m_iUnitLevel = iLevel;
	}

	public void SetListPosition(int iPos)
	{
		m_iUnitIndexPosition = iPos;
	}

	public void SetButtonColor(Color32 color)
	{
		m_buttonUnit.Color = color;
	}

	protected void OnInputBackground(ref POINTER_INFO ptr)
	{
		// Only TAP events select the row; presses, drags and releases fall through.
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			this.OnClickItem();
		}
	}

	protected void OnClickItem()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		// Hands both the list position and the unit ID to the popup, so both setters must have run
		// before the row is tapped.
		ResearchCenterPopup vPopup = UIPopupManager.GetPopup<ResearchCenterPopup>(false);
		vPopup.HandleUnitClick(m_iUnitIndexPosition, m_iUnitID);
	}

	public int GetUnitID()
	{
		return m_iUnitID;
	}

	public int GetUnitLevel()
	{
		return m_iUnitLevel;
	}

	public void AnimateAlpha()
	{
		// Fades every colorable child from alpha 0 to 1 over 0.8 s with an exponential ease-out.
		VelsaniaFade.DoAlpha(GetSprites(), EZAnimation.ANIM_MODE.FromTo, 0f, 1f, EZAnimation.expOut, .8f, 0);
	}

  protected void OnClickInfo()
  {
    // ShowCard runs as the completion callback, so the card only opens once the row has finished
    // collapsing.
    FlipShrink(ShowCard);
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
    if (GetScrollList() != null)
    {
      GetScrollList().ScrollToItem(Index, 0.3f);
    }
  }

  void ShowCard(EZAnimation anim)
  {
    TrainPopupItemFlipped vPopup = UIPopupManager.GetPopup<TrainPopupItemFlipped>(false);
    vPopup.isTrainPopup = false;
    vPopup.pos = transform.position;
    vPopup.unitPos = m_iUnitIndexPosition;
    // Toggles rather than forces open, so a second info tap on the same shared card closes it.
    vPopup.SetOpen(!vPopup.IsOpen());
    vPopup.SetUnitInfos((EnemyType)m_iUnitID);
    // Releases the input lock that FlipShrink took. Without it the whole UI would stay locked.
    UIManager.instance.UnlockInput();
  }

  protected void FlipShrink(EZAnimation.CompletionDelegate delOnEnd)
  {
    UIManager.instance.LockInput();
    // Scales X from 1 to 0 over 0.25 s with linear timing. The caller's delegate must unlock
    // input.
    AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.one, new Vector3(0, 1, 1), new EZAnimation.Interpolator(EZAnimation.linear), 0.25f, 0f, null, delOnEnd);
  }

  public void OnFinish(EZAnimation anim)
  {
    UIManager.instance.UnlockInput();
  }

  public void FlipShrinkShow(EZAnimation.CompletionDelegate delOnEnd)
  {
    UIManager.instance.LockInput();
    AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(0, 1, 1), Vector3.one, new EZAnimation.Interpolator(EZAnimation.linear), 0.25f, 0, OnStartShrink, delOnEnd);
  }

  protected void OnStartShrink(EZAnimation anim)
  {
    // For clipped rows, reassigning ClippingRect on a scheduled call reapplies clipping to the
    // row's restored geometry after the scale-up starts.
    if (Clipped)
    {
      Scheduler.Execute(delegate()
      {
        ClippingRect = ClippingRect;
      });
    }
  }

  public bool IsCardFlipped()
  {
    return m_bIsCardFlipped;
  }

  public bool UpdateList(bool bUpdate = false)
  {
    // Returns its argument unchanged, so a call with no argument yields false.
    return bUpdate;
  }

	public IColorable[] GetSprites()
	{
		if (m_vSprites == null)
		{
			// Includes inactive children (true). The result is cached on first call, so children
			// added later are never faded.
			Component[] pComponents = gameObject.GetComponentsInChildren(typeof(IColorable), true);
			m_vSprites = new IColorable[pComponents.Length];
			for (int i = 0; i < pComponents.Length; i++)
			{
				m_vSprites[i] = (IColorable)pComponents[i];
			}
		}
		return m_vSprites;
	}

	public void SetSelected(bool bSelected)
	{
		if (m_imgSelectedSprite != null)
		{
			m_imgSelectedSprite.gameObject.SetActive(bSelected);
		}
	}
}
