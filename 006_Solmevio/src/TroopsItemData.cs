/*
 * Drives one troop slot in a selection list. It shows the troop image loaded from the TroopItem
 * bundle, a count label and a button. UpdateInfo switches between a disabled look with image
 * variant 4 when the count is zero or less, and a normal look with variant 0. SetEnabled and
 * SetEmpty toggle the child objects for an occupied or blank slot. A click selects the troop in
 * TroopsManager and notifies the registered delegate. Layout queries from IContainerItem are
 * answered by the button.
 */
using UnityEngine;

public class TroopsItemData : UIListItemContainer, IContainerItem
{
	[SerializeField]
	public SpriteText m_lblTroopCount;
	[SerializeField]
	private UISimpleSprite m_sprtEmptyTroop;
	[SerializeField]
	public UIButton m_btnTroop;
	[SerializeField]
	private SimpleSprite m_imgTroop;

	/// <summary>
	/// Called after the selection changes, with this item and its troop image.
	/// </summary>
	protected TroopsItemData.SelectTroopDelegate m_delOnSelectTroop;
	protected EnemyType m_eType;
	protected int m_iID;
	protected string m_sName = string.Empty;

	public EnemyType EnemyType
	{
	    get
	    {
	        return this.m_eType;
	    }
	}

    public SimpleSprite GetImage()
    {
        return this.m_imgTroop;
    }

	protected virtual void OnDestroy()
	{
	    if (this.m_imgTroop != null)
	    {
	        // Replaces the texture with an empty 0x0 one before the references are released.
	        this.m_imgTroop.SetTexture(new Texture2D(0, 0));
	    }
	  		m_imgTroop = null;
	  		m_lblTroopCount = null;
	  		m_sprtEmptyTroop = null;
	  		m_btnTroop = null;
	}

	/// <summary>
	/// Unlike SetEmpty and SetEnabled, this does not null-check the label or button, so both must
	/// be assigned.
	/// </summary>
	public void UpdateInfo(int iTroopCount)
	{
	  		m_lblTroopCount.Text = UtilityScript.ThousandFormat((long)iTroopCount, false);
	  		if (iTroopCount <= 0)
	  		{
	  				m_btnTroop.SetControlState( UIButton.CONTROL_STATE.DISABLED );
	  				string sPath = DorvenexUtility.GetEnemyPath(m_eType, 4);
	  				this.SetEnemyImage(sPath);
	  		}
	  		else
	  		{
	  				m_btnTroop.SetControlState(UIButton.CONTROL_STATE.NORMAL);
	  				string sPath2 = DorvenexUtility.GetEnemyPath(m_eType, 0);
	  				this.SetEnemyImage(sPath2);
	  		}
	}

	public void SetEnabled(bool bEnabled)
	{
	    if (bEnabled)
	    {
	        SetEnabled();
	    }
	    else
	    {
	        SetEmpty();
	    }
	}

	public void SetEmpty()
	{
	    if (this.m_sprtEmptyTroop != null)
	    {
	        this.m_sprtEmptyTroop.gameObject.SetActive(true);
	    }
	    if (this.m_lblTroopCount != null)
	    {
	        this.m_lblTroopCount.Text = string.Empty;
	        this.m_lblTroopCount.gameObject.SetActive(false);
	    }
	    if (this.m_btnTroop != null)
	    {
	        this.m_btnTroop.gameObject.SetActive(false);
	    }
	    if (this.m_imgTroop != null)
	    {
	        this.m_imgTroop.gameObject.SetActive(false);
	    }
	}

	/// <summary>
	/// The label is reset to "0"; UpdateInfo writes the real count afterwards.
	/// </summary>
	public void SetEnabled()
	{
	    if (this.m_lblTroopCount != null)
	    {
	        this.m_lblTroopCount.Text = "0";
	        this.m_lblTroopCount.gameObject.SetActive(true);
	    }
	    if (this.m_btnTroop != null)
	    {
	        this.m_btnTroop.gameObject.SetActive(true);
	    }
	    if (this.m_sprtEmptyTroop != null)
	    {
	        this.m_sprtEmptyTroop.gameObject.SetActive(false);
	    }
	    if (this.m_imgTroop != null)
	    {
	        this.m_imgTroop.gameObject.SetActive(true);
	    }
	}

    public UIButton GetButton()
    {
        return this.m_btnTroop;
    }

	public void SetOnSelectDelegate(TroopsItemData.SelectTroopDelegate delOnSelect)
	{
	  		m_delOnSelectTroop = delOnSelect;
	}

	/// <summary>
	/// The type must be set before UpdateInfo, which builds image paths from it; the normal variant
	/// 0 image is loaded here.
	/// </summary>
	public void SetEnemyType(EnemyType eEnemy)
	{
	  		m_eType = eEnemy;
	  		string sPath = DorvenexUtility.GetEnemyPath(eEnemy, 0);
	  		SetEnemyImage(sPath);	  		
	}

	private void SetEnemyImage(string sPath)
	{
	  		// No texture is loaded when no image is assigned.
	  		if (m_imgTroop != null)
	  		{
	  				Texture2D pTexture = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, sPath);
                    m_imgTroop.LoadAssetTexture(sPath, pTexture, false);
	  		}
	}

	public virtual void OnClickTroop()
	{
	    // During the listed steps of the two tutorials, clicks on any troop other than the hero
	    // are ignored.
	    if (this.m_eType != EnemyType.ENEMY_HERO && (TutorialMisc.IsRunningTutorial( TUTORIAL_TYPE.SecondBattle) || TutorialMisc.IsRunningTutorial(TUTORIAL_TYPE.SinglePlayerFirstLevel)) && (Tutorial.IsRunning("SecondBattle_Hint1", false) || Tutorial.IsRunning("SecondBattle_Hint1-2", false) || Tutorial.IsRunning("SecondBattle_WaitGiveInstructions", false) || Tutorial.IsRunning("SinglePlayerFirstLevel_WaitDropHero", false)))
	    {
	        return;
	    }
	    if (TroopsManager.GetInstance() != null)
	    {
	        VelsaniaAudioList.GetInstance().Play("Click_Positive");
	        EnemyType eSelectedEnemy;
	        // Clicking the type that is already selected passes EnemyType.ENEMY_NAE instead, so
	        // repeated clicks alternate between this type and ENEMY_NAE.
	        if (TroopsManager.GetInstance().GetSelectedEnemy() == this.m_eType)
	        {
	            eSelectedEnemy = EnemyType.ENEMY_NAE;
	        }
	        else
	        {
	            eSelectedEnemy = this.m_eType;
	        }
	        TroopsManager.GetInstance().SetEnemySpawn(eSelectedEnemy);
	        // The delegate is called only when TroopsManager exists, after the spawn type has been
	        // updated.
	        if (this.m_delOnSelectTroop != null)
	        {
	            this.m_delOnSelectTroop(this, this.m_imgTroop);
	        }
	    }
	}

    /// <summary>
    /// Falls back to Center alignment and a zero size when no button is assigned.
    /// </summary>
    public ContainerAlignment.Alignment_Type GetAlignment(int axis)
    {
        if (this.m_btnTroop != null)
        {
            return this.m_btnTroop.GetAlignment(axis);
        }
        return ContainerAlignment.Alignment_Type.Center;
    }

    public Vector3 GetSize()
    {
        if (this.m_btnTroop != null)
        {
            return this.m_btnTroop.GetSize();
        }
        return Vector3.zero;
    }

    /// <summary>
    /// The explicit interface member returns this component's own GameObject.
    /// </summary>
    GameObject IContainerItem.gameObject
    {
        get
        {
            return base.gameObject;
        }
    }

	public delegate void SelectTroopDelegate(TroopsItemData go, SpriteRoot img);
}
