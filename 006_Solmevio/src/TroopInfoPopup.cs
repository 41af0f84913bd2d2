/*
 * Shows a popup with the stats of one enemy type, plus a small camera viewport placed over a
 * portrait frame. Start lays out the stat bars, fits the viewport camera to the frame, takes the
 * enemy type from m_TestType and fills the labels. Each wake resets the bonus bars, sets the title
 * and refills the info; AfterWake turns the viewport camera on and Close turns it off. SetUnitInfo
 * needs m_pUnit, which Open fills, and sizes each bar against level-0 data for the same type.
 * FocusCameraOnGameObject and the gizmos work from the combined renderer bounds of an object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TroopInfoPopup : DorvenexPopupBase
{
	[SerializeField]
	private Camera m_pViewPortCam;
	
	//Common Stats
	[SerializeField]
	private BarInfoItem[] m_Items;
	[SerializeField]
	private SpriteText m_lblLevelValue;
	
	[SerializeField]
	protected SpriteText m_labelTextInfo;
	
	[SerializeField]private int PopupWidth;
	[SerializeField]private int PopupHeight;
		
	[SerializeField]private UISimpleSprite m_Popupbackground;
	[SerializeField]private SpriteText m_lblPopupTitle;
	
	[SerializeField]
	private SpriteText m_lblTargetValue;
	
	private BaseBuilding m_pBuilding;
	
	private UnitData m_pUnit;
	private GameObject m_pInstance;
	
	[SerializeField]
	private Transform m_pSpawnPointWaypoint;
	
	[SerializeField]
	private GameObject m_TesteObj;
	[SerializeField]
	private UISimpleSprite m_PortFrame;
	
	/// <summary>
	/// Divisor applied to the bounds diagonal to get the framing radius, so a larger value gives a
	/// smaller radius and brings the camera closer.
	/// </summary>
	public float m_fRadius;
	/// <summary>
	/// Value written to the level label by SetInfo.
	/// </summary>
	public int m_iLevel;
	
	[SerializeField] private EnemyType m_TestType;
	
	/// <summary>
	/// Start overwrites this with m_TestType before the first SetInfo.
	/// </summary>
	private EnemyType m_eType = EnemyType.ENEMY_WORKER;
	
	public float m_fRate= 1.0f;
	
	private void Start()
	{
		
		//Adjust the items position
		for (int i = 0; i < m_Items.Length; i++)
		{
			// Stacks the bars 20 units apart at a fixed x of 45: i=0 gives y=30, i=1 gives 10, i=2
			// gives -10 and i=3 gives -30.
			m_Items[i].transform.localPosition = new Vector3(45.0f, ((float)i*-20.0f) + 30);
		}
		
		SetViewPort();
		
		m_eType = m_TestType;
		
		SetInfo();
	}
	
	protected override void OnWake ()
	{
		base.OnWake ();
		// Bonus bars are cleared on every wake so values from an earlier opening are not left on
		// screen.
		for (int i = 0; i < m_Items.Length; i++)
		{
			if (m_Items[i] != null)
			{
				m_Items[i].SetBonusBar(0.0f, false);
			}
		}
		Log( m_eType.ToString() + string.Empty );
		m_lblPopupTitle.Text = DorvenexUtility.EnemyTypeToString(m_eType);
		SetInfo();
		
		AdjustObjToCamera();
	}
	
	protected override void AfterWake()
	{
		base.AfterWake();
		// enable camera
		m_pViewPortCam.camera.enabled = true;
	}
	
	void Open(EnemyType eType, int iLvl)
	{
		m_eType = eType;
		
		// Loads the unit data for the given level, which SetUnitInfo later compares against the
		// level-0 data.
		m_pUnit = GameDataReader.GetEnemyData(m_eType,iLvl).Value;
			
	}
	
	protected override void OnClickCloseButton ()
	{
		
		base.OnClickCloseButton ();
		this.Close();
	}
	
	public override bool Close()
	{
		// Destroys the spawned model before the base close runs, and clears the reference so
		// OnDrawGizmos stops drawing it.
		Destroy(m_pInstance);
		m_pInstance = null;
		
		// disable camera
		m_pViewPortCam.enabled = false;
		
		return base.Close ();
	}
	
	public void OnClickClose()
	{
		this.Close();
	}
	
	public void SetInfo()
	{
		int iLvl = 0 ;
		if(m_lblTargetValue != null)
		{
			// Hidden first; SetUnitInfo shows it again only if the level-0 data lookup succeeds.
			m_lblTargetValue.gameObject.SetActive(false);
		}
		
		//Nome da unidade a ser exibida
		SetTitle( DorvenexUtility.EnemyTypeToString(m_eType));	
		SetLevel(m_iLevel);
		
		SetUnitInfo();
	}
	
	void SetUnitInfo()
	{
		
		try
		{
			int iLvl = 0;
			// Level-0 data for the same type is the reference that every bar is measured against.
			UnitData b = GameDataReader.GetEnemyData(m_eType,iLvl).Value;
			
			Log("0");
			
			m_lblTargetValue.gameObject.SetActive(true);
			string targetText =  "[#ffffff]Target: [#ffff8A]<Targets>";
			targetText = targetText.Replace("<Targets>",string.Empty);
			
			Log("1");
			// Indexes 0 to 3 are used directly, so m_Items needs at least four entries. If any
			// step throws, the catch skips the remaining bars.
			m_Items[0].SetLabelInfo("Hit Points:");
			m_Items[0].SetLabelValue( string.Format("{0:0}", m_pUnit.GetHealth()) );
			// The bar fill is the ratio to the level-0 value. For example, 150 health against a
			// base of 100 gives 1.5, and the label shows "150" because the "{0:0}" format rounds
			// to a whole number.
			m_Items[0].SetProgressBarValue(m_pUnit.GetHealth()/b.GetHealth(), true );
				
			Log("2");
			m_Items[1].SetLabelInfo("Damage Per Second:");
			m_Items[1].SetLabelValue( string.Format("{0:0}", m_pUnit.GetAttack()) ); //Dps	
			m_Items[1].SetProgressBarValue(m_pUnit.GetAttack()/b.GetAttack(), true );
			
			Log("3");
			m_Items[2].SetLabelInfo("Speed:");
			m_Items[2].SetLabelValue( string.Format("{0:0}", m_pUnit.GetSpeed()) );
			m_Items[2].SetProgressBarValue(m_pUnit.GetSpeed()/b.GetSpeed(), true);
			
			Log("4");
			m_Items[3].SetLabelInfo("Range:");
			m_Items[3].SetLabelValue( string.Format("{0:0}", m_pUnit.GetRange()));
			m_Items[3].SetProgressBarValue(m_pUnit.GetRange()/b.GetRange(), true);
		}	
		catch{ Log("Error while trying to set the window info"); }
	}
		
	//-------------------- INI - Setters ---------------//
	void SetDescriptionInfo ( string sInfo )
	{
		if (m_labelTextInfo != null)
		{
			m_labelTextInfo.Text = sInfo;
		}
	}
	
	void SetTitle(string sTitle)
	{
		m_lblPopupTitle.Text = sTitle;
		
	}
	
	void SetLevel(int iLvl)
	{
		if (m_lblLevelValue != null)
		{
			m_lblLevelValue.Text = iLvl.ToString();
		}
		
	}
	//-------------------- END - Setters ---------------//
	
	void InstantiateUnit()
	{
		if (m_pBuilding != null)
		{
		}
		else
		{
			Log("(InstantiateBuilding)Building not set!");
		}
	}
	
	Bounds CalculateBounds(GameObject go)
    {
    	// Starts as a zero-size box at the root position, so the root is always included even when
    	// there are no renderers.
    	Bounds returnObj =  new Bounds(go.transform.position, Vector3.zero);
		foreach (Renderer renderer in go.GetComponentsInChildren(typeof(Renderer))) 
		{
			returnObj.Encapsulate(renderer.bounds);
		}
	    return returnObj;
	}
	
	void FocusCameraOnGameObject(Camera c, GameObject go)
    {
	    Bounds b = CalculateBounds(go);
	    
	    Vector3 size = b.size;
	    // Radius of a sphere that holds the model: the diagonal of its bounds divided by
	    // m_fRadius.
	    float radius = size.magnitude / m_fRadius;
	    float h = c.GetScreenHeight();
	    float w = c.GetScreenWidth();
	    // Despite its name this is the horizontal field of view, 2·atan(tan(vfov/2)·aspect). For a
	    // vertical FOV of 60 and aspect 1.5, tan 30°·1.5 ≈ 0.866 and atan gives 40.9°, so the
	    // result is about 81.8°.
	    float halfAngle = (2.0f * Mathf.Atan(Mathf.Tan(c.fieldOfView * Mathf.Deg2Rad / 2) * c.aspect)) * Mathf.Rad2Deg;
	    
	    float angle = Mathf.Min(c.fieldOfView, halfAngle);
	    
	    // Uses the narrower of the two angles so the sphere fits in both directions. With an angle
	    // of 60, sin 30° = 0.5, so the distance is twice the radius.
	    float distance = radius / Mathf.Sin(angle * Mathf.Deg2Rad / 2 );
	    
	    Log("Radius = " + radius + " dist = " + distance);
	    Log("Fov = " + angle + " hFov = " + halfAngle);
	    
	    // Only the local z changes; x and y keep their current values before the camera turns
	    // toward the bounds centre.
	    c.transform.localPosition = new Vector3( 	c.transform.localPosition.x, 
	    											c.transform.localPosition.y,
	    											distance);
	    
	    // An orthographic camera ignores distance, so the radius is used as its half-height
	    // instead.
	    if (c.orthographic)
			c.orthographicSize = radius ;
	    
	    c.transform.LookAt(b.center);
	}
	
	IEnumerator _CheckResources()
	{
        yield return null;
    }
    
    void OnDrawGizmos()
    {
    if (m_pInstance != null)
        {
		    Bounds b = CalculateBounds(m_pInstance);
		    
		    Vector3 size = b.size;
		    float radius = size.magnitude / m_fRadius;
		    
	    	Gizmos.DrawWireSphere(b.center, radius);
        }
        
        if (m_TesteObj != null)
        {
		    Bounds b = CalculateBounds(m_TesteObj);
		    
		    Vector3 size = b.size;
		    // The test object uses a fixed divisor of 2.5 instead of m_fRadius.
		    float radius = size.magnitude / 2.5f;
		    
	    	Gizmos.DrawWireSphere(b.center, radius);
        }
    }
    
    protected override void Update()
	{
		base.Update();
	}
	
	void  SetViewPort()
	{
		
		if (m_pViewPortCam != null)
		{
			Rect vRectSprite = new Rect();

			float fScreenWidth = Screen.width;
			float fScreenHeight = Screen.height;
			float fAspectRatio = fScreenWidth / fScreenHeight;
			
			// Takes the frame's top-left corner (min x, max y) and bottom-right corner (max x, min
			// y) into screen space through the UI camera.
			Vector3 vMin = UIManager.instance.rayCamera.WorldToScreenPoint(	 new Vector3(	m_PortFrame.gameObject.GetComponent<Renderer>().bounds.min.x, 
																								m_PortFrame.gameObject.GetComponent<Renderer>().bounds.max.y,
																								0));
			
			Vector3 vMax = UIManager.instance.rayCamera.WorldToScreenPoint( new Vector3(	m_PortFrame.gameObject.GetComponent<Renderer>().bounds.max.x, 
																								m_PortFrame.gameObject.GetComponent<Renderer>().bounds.min.y,
																								0));
			
			Rect vSpriteMidArea = new Rect(vMin.x, Screen.height - vMin.y, vMax.x - vMin.x, vMin.y - vMax.y);
			
			vRectSprite.x = vSpriteMidArea.x;
			// Works out to vMax.y, the frame's bottom edge in bottom-left-origin pixels. For a
			// screen height of 1000, vMin.y=700 and vMax.y=400: the height is 300 and the mid y is
			// 300, so y = 1000 - 300 - 300 = 400.
			vRectSprite.y = fScreenHeight - vSpriteMidArea.height - vSpriteMidArea.y;
			
			// The rectangle is 2 pixels smaller than the frame in width and height.
			vRectSprite.width = vSpriteMidArea.width - 2;
			vRectSprite.height = vSpriteMidArea.height - 2;
			
			m_pViewPortCam.pixelRect = vRectSprite;
		}
	}
	
	void AdjustObjToCamera()
	{
		Vector3 pos1 = Vector3.zero;
	}
	
	void Log(string msg)
	{
	}
}
