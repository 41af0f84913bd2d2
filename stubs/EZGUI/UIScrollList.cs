// Stand-in for the EZ GUI asset (Above & Beyond Software): UIScrollList, a list of items
// (IUIListObject) laid out one after the other under a content pivot. It keeps its items in
// order with their indices, places them along its orientation, scrolls (position 0 to 1, set,
// eased over time or dragged) and clips the items to its viewable area.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour, IUIObject
{
	public enum ORIENTATION
	{
		HORIZONTAL,
		VERTICAL
	}

	/// <summary>
	/// Where the items sit across the list.
	/// </summary>
	public enum ALIGNMENT
	{
		LEFT_TOP,
		CENTER,
		RIGHT_BOTTOM
	}

	#region Fields
	public ORIENTATION orientation = ORIENTATION.VERTICAL;
	public ALIGNMENT alignment = ALIGNMENT.CENTER;

	/// <summary>
	/// Size of the part of the list that shows, in local units, centred on the list.
	/// </summary>
	public Vector2 viewableArea = new Vector2( 100f, 100f );

	/// <summary>
	/// Space between two items.
	/// </summary>
	public float itemSpacing = 0f;

	/// <summary>
	/// When false, items glide to new places over positionEaseDuration.
	/// </summary>
	public bool positionItemsImmediately = true;
	public float positionEaseDuration = 0.5f;

	protected List<IUIListObject> m_vItems = new List<IUIListObject>();
	protected Transform m_tContentPivot;
	protected float m_fScrollPosition = 0f;
	protected float m_fContentLength = 0f;
	protected List<float> m_vItemOffsets = new List<float>();
	protected List<float> m_vItemLengths = new List<float>();
	protected IUIListObject m_pSelectedItem;
	protected object m_pData;
	protected bool m_bControlIsEnabled = true;
	protected bool m_bDragging = false;
	protected EZInputDelegate inputDelegate;

	// Scrolling over time (ScrollListTo, ScrollToItem).
	protected bool m_bScrolling = false;
	protected float m_fScrollStart;
	protected float m_fScrollDelta;
	protected float m_fScrollTime;
	protected float m_fScrollDuration;
	protected EZAnimation.Interpolator m_pScrollInterpolator;
	#endregion Fields

	#region Life cycle
	protected virtual void Awake()
	{
		GetContentPivot();
		// The list takes its touches (drags) on a collider over its viewable area.
		if ( collider == null )
		{
			BoxCollider pBox = gameObject.AddComponent<BoxCollider>();
			pBox.size = new Vector3( viewableArea.x, viewableArea.y, 0f );
		}
	}

	/// <summary>
	/// Moves an eased scroll on by the frame's time.
	/// </summary>
	public virtual void LateUpdate()
	{
		if ( m_bScrolling )
		{
			m_fScrollTime += Time.unscaledDeltaTime;
			if ( m_fScrollTime >= m_fScrollDuration )
			{
				m_bScrolling = false;
				ScrollPosition = m_fScrollStart + m_fScrollDelta;
			}
			else
			{
				ScrollPosition = m_pScrollInterpolator( m_fScrollTime, m_fScrollStart, m_fScrollDelta, m_fScrollDuration );
			}
		}
	}
	#endregion Life cycle

	#region Items
	/// <summary>
	/// Transform the items are placed under; it moves when the list scrolls.
	/// </summary>
	public Transform contentPivot
	{
		get { return GetContentPivot(); }
	}

	protected Transform GetContentPivot()
	{
		if ( m_tContentPivot == null )
		{
			GameObject go = new GameObject( "Mover" );
			m_tContentPivot = go.transform;
			m_tContentPivot.parent = transform;
			m_tContentPivot.localPosition = Vector3.zero;
			m_tContentPivot.localRotation = Quaternion.identity;
			m_tContentPivot.localScale = Vector3.one;
		}
		return m_tContentPivot;
	}

	public int Count
	{
		get { return m_vItems.Count; }
	}

	public IUIListObject GetItem( int index )
	{
		if ( index < 0 || index >= m_vItems.Count )
		{
			return null;
		}
		return m_vItems[index];
	}

	public IUIListObject SelectedItem
	{
		get { return m_pSelectedItem; }
		set { m_pSelectedItem = value; }
	}

	/// <summary>
	/// Adds the item at the end; with bUpdate false the items are placed at the next
	/// RepositionItems or Refresh.
	/// </summary>
	public void AddItem( IUIListObject item, bool bUpdate = true )
	{
		InsertItem( item, m_vItems.Count, bUpdate );
	}

	/// <summary>
	/// Adds the object's list item component (IUIListObject) at the end.
	/// </summary>
	public void AddItem( GameObject go )
	{
		if ( go == null )
		{
			return;
		}
		AddItem( go.GetComponent( typeof( IUIListObject ) ) as IUIListObject );
	}

	/// <summary>
	/// Puts the item at the position; an inactive item (a copy of a hidden sample row) is
	/// activated, as EZ GUI's list does when adding (its activateWhenAdding, on by default).
	/// </summary>
	public void InsertItem( IUIListObject item, int position, bool bUpdate = true )
	{
		if ( item == null )
		{
			return;
		}
		if ( !item.gameObject.activeSelf )
		{
			item.gameObject.SetActive( true );
		}
		m_vItems.Remove( item );
		position = Mathf.Clamp( position, 0, m_vItems.Count );
		m_vItems.Insert( position, item );
		item.SetList( this );
		// A container takes as its parts what was put under it before it was added, as EZ GUI's
		// list finds them when it measures the item.
		if ( item is UIListItemContainer )
		{
			( (UIListItemContainer)item ).ScanChildren();
		}
		Transform t = item.transform;
		if ( t.parent != GetContentPivot() )
		{
			t.parent = GetContentPivot();
			t.localRotation = Quaternion.identity;
		}
		UpdateIndices();
		if ( bUpdate )
		{
			PositionItems();
		}
	}

	public void RemoveItem( int index, bool destroy = false, bool bSetScrollTo = true )
	{
		RemoveItem( GetItem( index ), destroy, bSetScrollTo );
	}

	/// <summary>
	/// Takes the item out of the list; with destroy its object is destroyed, otherwise it is left
	/// as it is (it still knows the list, as in EZ GUI). With bSetScrollTo the scroll position is
	/// brought back into the list's range.
	/// </summary>
	public void RemoveItem( IUIListObject item, bool destroy = false, bool bSetScrollTo = true )
	{
		if ( item == null || !m_vItems.Remove( item ) )
		{
			return;
		}
		if ( m_pSelectedItem == item )
		{
			m_pSelectedItem = null;
		}
		if ( destroy )
		{
			Destroy( item.gameObject );
		}
		UpdateIndices();
		PositionItems();
		if ( bSetScrollTo )
		{
			ScrollPosition = Mathf.Clamp01( m_fScrollPosition );
		}
	}

	/// <summary>
	/// Takes every item out of the list; with bDestroyObjects their objects are destroyed.
	/// </summary>
	public void ClearList( bool bDestroyObjects = false )
	{
		IUIListObject[] vItems = m_vItems.ToArray();
		m_vItems.Clear();
		m_pSelectedItem = null;
		foreach ( IUIListObject item in vItems )
		{
			if ( item == null || item.Equals( null ) )
			{
				continue;
			}
			item.SetList( null );
			if ( bDestroyObjects )
			{
				Destroy( item.gameObject );
			}
		}
		m_fScrollPosition = 0f;
		m_bScrolling = false;
		PositionItems();
	}

	/// <summary>
	/// Called by an item being destroyed while in the list.
	/// </summary>
	public void OnItemDestroyed( IUIListObject item )
	{
		if ( m_vItems.Remove( item ) )
		{
			UpdateIndices();
			PositionItems();
		}
	}

	protected void UpdateIndices()
	{
		for ( int i = 0; i < m_vItems.Count; i++ )
		{
			m_vItems[i].Index = i;
		}
	}
	#endregion Items

	#region Layout
	/// <summary>
	/// Places every item again.
	/// </summary>
	public void RepositionItems()
	{
		PositionItems();
	}

	/// <summary>
	/// Places every item again and measures the content.
	/// </summary>
	public void Refresh()
	{
		PositionItems();
		UpdateCamera();
	}

	/// <summary>
	/// Lines the items up along the orientation, each after the previous one and itemSpacing,
	/// aligned across the list by alignment; inactive items take no space. Unless
	/// positionItemsImmediately, items glide to their places.
	/// </summary>
	public void PositionItems()
	{
		m_vItemOffsets.Clear();
		m_vItemLengths.Clear();
		float fOffset = 0f;
		bool bVertical = orientation == ORIENTATION.VERTICAL;
		for ( int i = 0; i < m_vItems.Count; i++ )
		{
			IUIListObject item = m_vItems[i];
			Vector2 vSize = GetItemSize( item );
			float fLength = bVertical ? vSize.y : vSize.x;
			float fAcross = bVertical ? vSize.x : vSize.y;
			m_vItemOffsets.Add( fOffset );
			m_vItemLengths.Add( fLength );
			if ( item == null || item.Equals( null ) || !item.gameObject.activeSelf )
			{
				continue;
			}

			float fView = bVertical ? viewableArea.x : viewableArea.y;
			float fAcrossPos;
			switch ( alignment )
			{
				case ALIGNMENT.LEFT_TOP: fAcrossPos = -fView * 0.5f + fAcross * 0.5f; break;
				case ALIGNMENT.RIGHT_BOTTOM: fAcrossPos = fView * 0.5f - fAcross * 0.5f; break;
				default: fAcrossPos = 0f; break;
			}
			if ( !bVertical )
			{
				// Across a horizontal list LEFT_TOP is the top side, which is up.
				fAcrossPos = -fAcrossPos;
			}

			float fAlong = fOffset + fLength * 0.5f;
			Vector3 vPos = item.transform.localPosition;
			Vector3 vTarget = bVertical ? new Vector3( fAcrossPos, -fAlong, vPos.z ) : new Vector3( fAlong, fAcrossPos, vPos.z );
			if ( !positionItemsImmediately && positionEaseDuration > 0f && vPos != vTarget )
			{
				AnimatePosition.Do( item.gameObject, EZAnimation.ANIM_MODE.To, vTarget, EZAnimation.linear, positionEaseDuration );
			}
			else
			{
				item.transform.localPosition = vTarget;
			}
			fOffset += fLength + itemSpacing;
		}
		m_fContentLength = Mathf.Max( 0f, fOffset - ( m_vItems.Count > 0 ? itemSpacing : 0f ) );
		PlaceContent();
	}

	/// <summary>
	/// Size an item takes: its item size when it is a container, else its sprite or collider.
	/// </summary>
	protected Vector2 GetItemSize( IUIListObject item )
	{
		if ( item == null || item.Equals( null ) || !item.gameObject.activeSelf )
		{
			return Vector2.zero;
		}
		UIListItemContainer pContainer = item as UIListItemContainer;
		if ( pContainer != null )
		{
			return pContainer.GetItemSize();
		}
		IContainerItem pSized = item as IContainerItem;
		if ( pSized != null )
		{
			Vector3 v = pSized.GetSize();
			return new Vector2( v.x, v.y );
		}
		return Vector2.zero;
	}

	/// <summary>
	/// Moves the content for the scroll position: at 0 the start of the content is at the start
	/// of the view, at 1 its end is at the end of the view.
	/// </summary>
	protected void PlaceContent()
	{
		bool bVertical = orientation == ORIENTATION.VERTICAL;
		float fView = bVertical ? viewableArea.y : viewableArea.x;
		float fScroll = Mathf.Max( 0f, m_fContentLength - fView ) * m_fScrollPosition;
		Vector3 vPos = GetContentPivot().localPosition;
		if ( bVertical )
		{
			vPos.y = fView * 0.5f + fScroll;
		}
		else
		{
			vPos.x = -fView * 0.5f - fScroll;
		}
		GetContentPivot().localPosition = vPos;
		ClipItems();
	}

	/// <summary>
	/// Gives each item the list's view as clipping rectangle; the items in the view are shown, as
	/// EZ GUI's clipping does.
	/// </summary>
	public void ClipItems()
	{
		Vector3 vTopLeft = transform.TransformPoint( new Vector3( -viewableArea.x * 0.5f, viewableArea.y * 0.5f, 0f ) );
		Vector3 vBottomRight = transform.TransformPoint( new Vector3( viewableArea.x * 0.5f, -viewableArea.y * 0.5f, 0f ) );
		Rect3D rect = new Rect3D( vTopLeft, vBottomRight );
		List<IUIListObject> vVisible = GetVisibleItems();
		foreach ( IUIListObject item in m_vItems )
		{
			IControl pControl = item as IControl;
			if ( pControl != null && !item.Equals( null ) )
			{
				pControl.ClippingRect = rect;
				if ( vVisible.Contains( item ) )
				{
					pControl.Hide( false );
				}
			}
		}
	}

	/// <summary>
	/// Start and end of the view along the list, in content units.
	/// </summary>
	protected void GetViewRange( out float fStart, out float fEnd )
	{
		bool bVertical = orientation == ORIENTATION.VERTICAL;
		float fView = bVertical ? viewableArea.y : viewableArea.x;
		fStart = Mathf.Max( 0f, m_fContentLength - fView ) * m_fScrollPosition;
		fEnd = fStart + fView;
	}

	/// <summary>
	/// Items at least partly in the view, in list order.
	/// </summary>
	protected List<IUIListObject> GetVisibleItems()
	{
		List<IUIListObject> vVisible = new List<IUIListObject>();
		float fStart;
		float fEnd;
		GetViewRange( out fStart, out fEnd );
		for ( int i = 0; i < m_vItems.Count && i < m_vItemOffsets.Count; i++ )
		{
			float fItemStart = m_vItemOffsets[i];
			float fItemEnd = fItemStart + m_vItemLengths[i];
			if ( fItemEnd > fStart && fItemStart < fEnd )
			{
				vVisible.Add( m_vItems[i] );
			}
		}
		return vVisible;
	}

	public int GetVisibleCount()
	{
		return GetVisibleItems().Count;
	}

	public IUIListObject GetVisibleItem( int index )
	{
		List<IUIListObject> vVisible = GetVisibleItems();
		if ( index < 0 || index >= vVisible.Count )
		{
			return null;
		}
		return vVisible[index];
	}

	public void UpdateCamera()
	{
		foreach ( IUIListObject item in m_vItems )
		{
			UIListItemContainer pContainer = item as UIListItemContainer;
			if ( pContainer != null )
			{
				pContainer.UpdateCamera();
			}
			else
			{
				IUseCamera pCamera = item as IUseCamera;
				if ( pCamera != null )
				{
					pCamera.UpdateCamera();
				}
			}
		}
	}
	#endregion Layout

	#region Scrolling
	/// <summary>
	/// 0 shows the start of the list, 1 its end.
	/// </summary>
	public float ScrollPosition
	{
		get { return m_fScrollPosition; }
		set
		{
			m_fScrollPosition = value;
			PlaceContent();
		}
	}

	public bool IsDragging
	{
		get { return m_bDragging; }
	}

	/// <summary>
	/// Scrolls to a position, over fDuration seconds along the easing when fDuration is above 0.
	/// </summary>
	public void ScrollListTo( float fPos, float fDuration = 0f, EZAnimation.EASING_TYPE eEasing = EZAnimation.EASING_TYPE.Linear )
	{
		if ( fDuration <= 0f )
		{
			m_bScrolling = false;
			ScrollPosition = fPos;
			return;
		}
		m_bScrolling = true;
		m_fScrollStart = m_fScrollPosition;
		m_fScrollDelta = fPos - m_fScrollPosition;
		m_fScrollTime = 0f;
		m_fScrollDuration = fDuration;
		m_pScrollInterpolator = EZAnimation.GetInterpolator( eEasing );
	}

	/// <summary>
	/// Scrolls so the item comes to the start of the view (or as near as the list's end lets it).
	/// </summary>
	public void ScrollToItem( IUIListObject item, float fDuration = 0f, EZAnimation.EASING_TYPE eEasing = EZAnimation.EASING_TYPE.Linear )
	{
		if ( item == null )
		{
			return;
		}
		ScrollToItem( m_vItems.IndexOf( item ), fDuration, eEasing );
	}

	public void ScrollToItem( int index, float fDuration = 0f, EZAnimation.EASING_TYPE eEasing = EZAnimation.EASING_TYPE.Linear )
	{
		if ( index < 0 || index >= m_vItems.Count )
		{
			return;
		}
		if ( m_vItemOffsets.Count != m_vItems.Count )
		{
			PositionItems();
		}
		bool bVertical = orientation == ORIENTATION.VERTICAL;
		float fView = bVertical ? viewableArea.y : viewableArea.x;
		float fRange = m_fContentLength - fView;
		float fPos = fRange > 0f ? Mathf.Clamp01( m_vItemOffsets[index] / fRange ) : 0f;
		ScrollListTo( fPos, fDuration, eEasing );
	}
	#endregion Scrolling

	#region Input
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
	/// Input on the list itself (its empty part): its input delegates are called, and a drag
	/// scrolls it.
	/// </summary>
	public void OnInput( ref POINTER_INFO ptr )
	{
		if ( !m_bControlIsEnabled || !gameObject.activeInHierarchy )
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
		Scroll( ref ptr );
	}

	/// <summary>
	/// Input that reached one of the items: a drag scrolls the list, a tap selects the item.
	/// </summary>
	public void OnItemInput( IUIListObject item, ref POINTER_INFO ptr )
	{
		if ( !m_bControlIsEnabled )
		{
			return;
		}
		if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			m_pSelectedItem = item;
		}
		Scroll( ref ptr );
	}

	/// <summary>
	/// Drags move the content with the finger; the list stops dragging when it is released.
	/// </summary>
	protected void Scroll( ref POINTER_INFO ptr )
	{
		switch ( ptr.evt )
		{
			case POINTER_INFO.INPUT_EVENT.DRAG:
			case POINTER_INFO.INPUT_EVENT.DRAG_MOVE:
			{
				bool bVertical = orientation == ORIENTATION.VERTICAL;
				float fView = bVertical ? viewableArea.y : viewableArea.x;
				float fRange = m_fContentLength - fView;
				if ( fRange > 0f )
				{
					m_bDragging = true;
					m_bScrolling = false;
					float fMove = bVertical ? ptr.inputDelta.y : -ptr.inputDelta.x;
					ScrollPosition = Mathf.Clamp01( m_fScrollPosition + fMove / fRange );
				}
				break;
			}
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			case POINTER_INFO.INPUT_EVENT.TAP:
				m_bDragging = false;
				break;
		}
	}
	#endregion Input
}
