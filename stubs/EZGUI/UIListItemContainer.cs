// Stand-in for the EZ GUI asset (Above & Beyond Software): UIListItemContainer, an item of a
// UIScrollList made of several child controls. It holds its index, data and list, keeps the list
// of its child sprites, texts and controls (clipping, hiding and camera go to all of them) and
// takes input for the whole item.
using System.Collections.Generic;
using UnityEngine;

public class UIListItemContainer : MonoBehaviour, IUIListObject, IControl
{
	#region Fields
	/// <summary>
	/// Main label of the item.
	/// </summary>
	public SpriteTextBase spriteText;

	/// <summary>
	/// When set, the children are looked for only the first time.
	/// </summary>
	protected bool m_scanChildrenOnlyOnce = false;
	protected bool m_bScanned = false;

	protected UIScrollList m_pList;
	protected int m_iIndex = -1;
	protected object m_pData;
	protected bool m_bControlIsEnabled = true;
	protected bool m_bHidden = false;
	protected Rect3D m_ClippingRect;
	protected bool m_bClipped = false;
	protected EZInputDelegate inputDelegate;

	/// <summary>
	/// Child objects that are part of the item, with whether they are only content (no input).
	/// </summary>
	protected Dictionary<GameObject, bool> m_dChildren = new Dictionary<GameObject, bool>();
	#endregion Fields

	#region Life cycle
	protected virtual void Awake()
	{
		ScanChildren();
	}

	public virtual void Start()
	{
		if ( !m_scanChildrenOnlyOnce || !m_bScanned )
		{
			ScanChildren();
		}
	}

	public virtual void OnEnable()
	{
	}

	public virtual void OnDestroy()
	{
		if ( m_pList != null )
		{
			m_pList.OnItemDestroyed( this );
			m_pList = null;
		}
	}
	#endregion Life cycle

	#region Children
	/// <summary>
	/// Takes every sprite, text and control under the item as part of it.
	/// </summary>
	public void ScanChildren()
	{
		m_bScanned = true;
		foreach ( SpriteRoot pSprite in GetComponentsInChildren<SpriteRoot>( true ) )
		{
			if ( !m_dChildren.ContainsKey( pSprite.gameObject ) )
			{
				m_dChildren[pSprite.gameObject] = false;
			}
		}
		foreach ( SpriteTextBase pText in GetComponentsInChildren<SpriteTextBase>( true ) )
		{
			if ( !m_dChildren.ContainsKey( pText.gameObject ) )
			{
				m_dChildren[pText.gameObject] = true;
			}
		}
		m_dChildren.Remove( gameObject );
	}

	/// <summary>
	/// Puts the object under the item and takes it as part of it.
	/// </summary>
	public void MakeChild( GameObject go )
	{
		if ( go == null )
		{
			return;
		}
		go.transform.parent = transform;
		AddChild( go );
	}

	/// <summary>
	/// Takes an object (already under the item or not) as part of the item; with bContentOnly it
	/// is only shown and clipped with the item and takes no input of its own.
	/// </summary>
	public void AddChild( GameObject go, bool bContentOnly = false )
	{
		if ( go == null || go == gameObject )
		{
			return;
		}
		m_dChildren[go] = bContentOnly;
		if ( m_bClipped )
		{
			ClipChild( go );
		}
	}

	public void RemoveChild( GameObject go )
	{
		if ( go == null )
		{
			return;
		}
		if ( m_dChildren.Remove( go ) && m_bClipped )
		{
			foreach ( SpriteRoot pSprite in go.GetComponents<SpriteRoot>() )
			{
				pSprite.Unclip();
			}
			foreach ( SpriteTextBase pText in go.GetComponents<SpriteTextBase>() )
			{
				pText.Unclip();
			}
		}
	}

	protected List<GameObject> GetChildren()
	{
		List<GameObject> vChildren = new List<GameObject>();
		foreach ( KeyValuePair<GameObject, bool> pair in m_dChildren )
		{
			if ( pair.Key != null )
			{
				vChildren.Add( pair.Key );
			}
		}
		return vChildren;
	}

	/// <summary>
	/// Adds a box collider covering the item's children, so the item takes input as a whole.
	/// </summary>
	public void AddCollider()
	{
		if ( GetComponent<Collider>() != null )
		{
			return;
		}
		BoxCollider pBox = gameObject.AddComponent<BoxCollider>();
		Vector2 vSize = GetItemSize();
		pBox.size = new Vector3( vSize.x, vSize.y, 0.001f );
	}

	/// <summary>
	/// Size the item takes in a list: the box around its children's sizes.
	/// </summary>
	public Vector2 GetItemSize()
	{
		bool bAny = false;
		Vector2 vMin = Vector2.zero;
		Vector2 vMax = Vector2.zero;
		foreach ( GameObject go in GetChildren() )
		{
			IContainerItem pItem = go.GetComponent( typeof( IContainerItem ) ) as IContainerItem;
			if ( pItem == null || !go.activeSelf )
			{
				continue;
			}
			Vector3 vSize = pItem.GetSize();
			Vector3 vPos = transform.InverseTransformPoint( go.transform.position );
			Vector2 vLow = new Vector2( vPos.x - vSize.x * 0.5f, vPos.y - vSize.y * 0.5f );
			Vector2 vHigh = new Vector2( vPos.x + vSize.x * 0.5f, vPos.y + vSize.y * 0.5f );
			vMin = bAny ? Vector2.Min( vMin, vLow ) : vLow;
			vMax = bAny ? Vector2.Max( vMax, vHigh ) : vHigh;
			bAny = true;
		}
		return vMax - vMin;
	}
	#endregion Children

	#region List
	public int Index
	{
		get { return m_iIndex; }
		set
		{
			if ( m_iIndex != value )
			{
				m_iIndex = value;
				OnIndexChanged( value );
			}
		}
	}

	/// <summary>
	/// Called when the item's place in its list changes.
	/// </summary>
	protected virtual void OnIndexChanged( int iIndex )
	{
	}

	public UIScrollList GetScrollList()
	{
		return m_pList;
	}

	public void SetList( UIScrollList list )
	{
		m_pList = list;
	}

	public object Data
	{
		get { return m_pData; }
		set { m_pData = value; }
	}

	public bool controlIsEnabled
	{
		get { return m_bControlIsEnabled; }
		set { m_bControlIsEnabled = value; }
	}
	#endregion List

	#region Clipping
	public Rect3D ClippingRect
	{
		get { return m_ClippingRect; }
		set
		{
			m_ClippingRect = value;
			m_bClipped = true;
			foreach ( GameObject go in GetChildren() )
			{
				ClipChild( go );
			}
		}
	}

	public bool Clipped
	{
		get { return m_bClipped; }
		set
		{
			if ( value )
			{
				ClippingRect = m_ClippingRect;
			}
			else
			{
				Unclip();
			}
		}
	}

	protected void ClipChild( GameObject go )
	{
		foreach ( SpriteRoot pSprite in go.GetComponents<SpriteRoot>() )
		{
			pSprite.ClippingRect = m_ClippingRect;
		}
		foreach ( SpriteTextBase pText in go.GetComponents<SpriteTextBase>() )
		{
			pText.ClippingRect = m_ClippingRect;
		}
	}

	public void Unclip()
	{
		m_bClipped = false;
		foreach ( GameObject go in GetChildren() )
		{
			foreach ( SpriteRoot pSprite in go.GetComponents<SpriteRoot>() )
			{
				pSprite.Unclip();
			}
			foreach ( SpriteTextBase pText in go.GetComponents<SpriteTextBase>() )
			{
				pText.Unclip();
			}
		}
	}

	public void Hide( bool tf )
	{
		m_bHidden = tf;
		foreach ( GameObject go in GetChildren() )
		{
			foreach ( SpriteRoot pSprite in go.GetComponents<SpriteRoot>() )
			{
				pSprite.Hide( tf );
			}
			foreach ( SpriteTextBase pText in go.GetComponents<SpriteTextBase>() )
			{
				pText.Hide( tf );
			}
		}
	}

	public void UpdateCamera()
	{
		foreach ( GameObject go in GetChildren() )
		{
			foreach ( Component c in go.GetComponents( typeof( IUseCamera ) ) )
			{
				((IUseCamera)c).UpdateCamera();
			}
		}
	}
	#endregion Clipping

	#region Input
	public void SetInputDelegate( EZInputDelegate del )
	{
		inputDelegate = del;
	}

	public void AddInputDelegate( EZInputDelegate del )
	{
		inputDelegate += del;
	}

	public void RemoveInputDelegate( EZInputDelegate del )
	{
		inputDelegate -= del;
	}

	/// <summary>
	/// Input of a touch on the item: its input delegates, then its list's.
	/// </summary>
	public virtual void OnInput( ref POINTER_INFO ptr )
	{
		if ( !m_bControlIsEnabled || m_bHidden || !gameObject.activeInHierarchy )
		{
			return;
		}
		if ( UIManager.Exists() )
		{
			UIManager.instance.OnPointerHitUI();
		}
		ptr.targetObj = this;
		if ( inputDelegate != null )
		{
			inputDelegate( ref ptr );
		}
		if ( m_pList != null )
		{
			m_pList.OnItemInput( this, ref ptr );
		}
	}
	#endregion Input
}
