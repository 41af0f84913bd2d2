/*
 * A component that lays out a list of child items along up to three axes and can itself be an item
 * inside another container. The list is built once from the serialized `m_uiObjects` array. In
 * play mode that array reference can then be dropped, so items added later live only in the list.
 * `UpdatePosition` places items one after another on each enabled axis and then shifts them all
 * according to the container's own alignment. `GetSize` reports the extent they occupy, which a
 * parent container uses when the parent lays out this one. In edit mode, selecting the object
 * re-runs the layout and draws the occupied rectangle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static ContainerAlignment;
using Enums.Extensions;

[AddComponentMenu("Velsania/Controls/Container")]
[ExecuteInEditMode]
public class UIContainer : MonoBehaviour, IContainerItem {
	/// <summary>
	/// In play mode, drops the serialized array after the list is built.
	/// </summary>
	public bool clearReferenceOnStart = true;
	/// <summary>
	/// Destroys this component after its first `Start`.
	/// </summary>
	public bool removeOnStart;
	/// <summary>
	/// 0 lays out immediately on enable, a positive value lays out after that many seconds, and a
	/// negative value does not lay out on enable.
	/// </summary>
	public float m_updateOnEnableDelay;
	/// <summary>
	/// When set, item sizes come from collider bounds instead of the items' own `GetSize`.
	/// </summary>
	public bool m_UserCollider;
	public AlignSetting m_AlignSettings;
	public GameObject[] m_uiObjects;

	/// <summary>
	/// Working list built from `m_uiObjects`. It stays null until `InitList` runs.
	/// </summary>
	protected List<IContainerItem> m_UIObjects;
	
	protected bool m_bUpdateOnce;
	protected bool m_bStarted = false;
	
	protected void Start () {
		// Guarded so that `UpdatePosition`, which calls `Start` in play mode to make sure the list
		// exists, runs the setup only once.
		if( m_bStarted )
			return;
		
		m_bStarted = true;
		InitList();
		
		if( !Application.isPlaying )
			UpdatePosition();
		else {
			// Safe only because `InitList` has already copied the array into `m_UIObjects`.
			if( clearReferenceOnStart )
				m_uiObjects = null;
			
			if( removeOnStart )
				Destroy(this);
		}
	}
	
	protected virtual void OnEnable() {
		// `m_bUpdateOnce`, set by `UpdateOnceOnEnable`, forces an immediate layout regardless of
		// the delay. `UpdatePosition` resets it.
		if( m_updateOnEnableDelay == 0 || m_bUpdateOnce )
			UpdatePosition();
		else if( m_updateOnEnableDelay >= 0 )
			Invoke( "UpdatePosition", m_updateOnEnableDelay );
	}
	
	/// <summary>
	/// Returns the configured alignment when the axis is enabled or `fakeAlign` is set on it, and
	/// `Center` otherwise.
	/// </summary>
	public Alignment_Type GetAlignment(int axis) {
		if( m_AlignSettings != null && m_AlignSettings[axis].enabled )
			return m_AlignSettings[axis].alignment;

		if( m_AlignSettings != null && m_AlignSettings[axis].fakeAlign )
			return m_AlignSettings[axis].alignment;
		
		return Alignment_Type.Center;		
	}

	/// <summary>
	/// Per axis: an enabled axis gets the sum of item sizes plus (count - 1) spacings. A disabled
	/// axis, or one with negative spacing, takes the largest single item if that is bigger.
	/// Example: widths 2, 3 and 1 with spacing 0.5 give 7. With spacing -1 the sum is 4, the
	/// largest item is 3, and the result is 4.
	/// </summary>
	public Vector3 GetSize() {
		InitList();
		
		if( m_UIObjects == null || m_UIObjects.Count == 0 )
			return Vector3.zero;
		
		Vector3 vSize = new Vector3();
		int kCount = m_UIObjects.Count - 1;
		for (int i=0;i<3;++i) {
			if( m_AlignSettings[i].enabled ) {
				float fSize = 0.0f;
				foreach( IContainerItem item in m_UIObjects )
					fSize += GetRealSize(item, i);
				
				vSize[i] = fSize + kCount * m_AlignSettings[i].spacing;
			}
			
			if( !m_AlignSettings[i].enabled || m_AlignSettings[i].spacing < 0 ) {
				float fSize = 0.0f;
				foreach( IContainerItem item in m_UIObjects ) {
					float fItemSize = GetRealSize(item, i);
					if( fItemSize > fSize )
						fSize = fItemSize;
				}
				
				vSize[i] = Math.Max(vSize[i], fSize);
			}
		}
		
		return vSize;
	}

	/// <summary>
	/// Builds the list only once. Entries with no `IContainerItem` component are logged and
	/// skipped, so list indices can differ from the array's.
	/// </summary>
	protected void InitList() {
		if( m_UIObjects != null )
			return;
		
		m_UIObjects = new List<IContainerItem>();
		if( m_uiObjects == null || m_uiObjects.Length <= 0 )
			return;
		
		foreach( GameObject go in m_uiObjects ) {
			if( go == null )
				continue;
			
			IContainerItem item = (IContainerItem) go.GetComponent(typeof(IContainerItem));
			if( item != null )
				m_UIObjects.Add(item);
			else
				Debug.Log( go.name + " does not have any IContainerItem component in it." );
		}
	}

	protected void OnDrawGizmosSelected () {
		if( Application.isPlaying )
			return;
		
		// Draw lines around the object to represent the space it has.
		UpdatePosition();
		Vector3 vSize = GetSize();
		// Fraction of the width on each side of the pivot. The default of 0.5 centres the box,
		// while Left alignment puts the whole width to the right of the pivot, matching a layout
		// that starts at 0 and grows positive.
		float fLeft = 0.5f;
		float fRight = 0.5f;
		float fTop = 0.5f;
		float fBottom = 0.5f;
		
		switch( GetAlignment(0) ) {
		case Alignment_Type.Left:
			fLeft = 1.0f;
			fRight = 0.0f;
			break;
		case Alignment_Type.Right:
			fLeft = 0.0f;
			fRight = 1.0f;
			break;
		}
		
		switch( GetAlignment(1) ) {
		case Alignment_Type.Lower:
			fTop = 1.0f;
			fBottom = 0.0f;
			break;
		case Alignment_Type.Upper:
			fTop = 0.0f;
			fBottom = 1.0f;
			break;
		}
		
		// The corners are built in world space from the transform's rotation and `lossyScale`, so
		// the box follows the object's orientation and scale.
		Vector3 vTopLeft = transform.position -
					transform.TransformDirection( Vector3.right * (vSize.x * fRight * transform.lossyScale.x) ) +
					transform.TransformDirection( Vector3.up * (vSize.y * fTop * transform.lossyScale.y) );
		Vector3 vTopRight = transform.position +
					transform.TransformDirection( Vector3.right * (vSize.x * fLeft * transform.lossyScale.x) ) +
					transform.TransformDirection( Vector3.up * (vSize.y * fTop * transform.lossyScale.y) );
		Vector3 vBottomRight = transform.position +
					transform.TransformDirection( Vector3.right * (vSize.x * fLeft * transform.lossyScale.x) ) -
					transform.TransformDirection( Vector3.up * (vSize.y * fBottom * transform.lossyScale.y) );
		Vector3 vBottomLeft = transform.position - 
					transform.TransformDirection( Vector3.right * (vSize.x * fRight * transform.lossyScale.x) ) -
					transform.TransformDirection( Vector3.up * (vSize.y * fBottom * transform.lossyScale.y) );
		
		Gizmos.color = Color.red;
		
		Gizmos.DrawLine(vTopLeft, vBottomLeft);
		Gizmos.DrawLine(vBottomRight, vTopRight);
		Gizmos.DrawLine(vBottomLeft, vBottomRight);
		Gizmos.DrawLine(vTopRight, vTopLeft);
	}
	
	public void UpdatePosition(bool bRecursive)
	{
		// Init list if they are not set yet all the time.
		if( !Application.isPlaying )
			InitList();
		else
			Start();
		
		if( m_UIObjects == null )
			return;
		
		int kCount = m_UIObjects.Count;
		if( kCount <= 0 )
			return ;
		
		// Active child containers are laid out before this container's own pass.
		if( bRecursive ) {
			for (int i=0; i<m_UIObjects.Count; ++i){ 
			    IContainerItem container = m_UIObjects[i];
				if( container is UIContainer && container.gameObject != null && container.gameObject.activeSelf) {
					UIContainer containerChild = container  as UIContainer;
					containerChild.UpdatePosition(true);
				}
			}	
		}
		
		m_bUpdateOnce = false;
		
		// Two passes per enabled axis. First each item is placed after the previous one according
		// to its own alignment, starting at `offset`. Then every item is shifted by the
		// container's alignment.
		for (int i=0;i<3;++i) {
			if( !m_AlignSettings[i].enabled )
				continue;
			
			bool bInverse = m_AlignSettings[i].inverse;
			float fSpacing = m_AlignSettings[i].spacing;
			float fOffset = m_AlignSettings[i].offset;
			float fTotalOccupied = fOffset;
			for (int j=0;j<kCount;++j) {
				// `inverse` walks the list from last to first, so the last item is placed first
				// along the axis.
				IContainerItem item = m_UIObjects[bInverse ? kCount-1-j : j];
				if( item == null || item.Equals(null) )
					continue;
				
				Vector3 v = item.gameObject.transform.localPosition;
				
				float fBoundSize = GetRealSize(item, i);
				v[i] = CalculateSpace(item.GetAlignment(i), ref fTotalOccupied, fBoundSize);

				// Make sure Spacing is correct when the game object is disabled.
				if (fBoundSize != 0.0f)
					fTotalOccupied += fSpacing; 
				
				item.gameObject.transform.localPosition = v;
			}
								
			//Adjust position
			float fBias = 0.0f;
			switch( GetAlignment(i) ) {
			case Alignment_Type.Center:
				// Half the occupied span, which excludes the trailing spacing and the offset.
				// Example: center-aligned widths 2 and 4 with spacing 1 end at 8, so the bias is
				// 3.5 and the centres land at -2.5 and 1.5, a span of -3.5 to 3.5.
				fBias = (fTotalOccupied - fSpacing - fOffset) * 0.5f;
				for (int j=0;j<kCount;++j) {
					IContainerItem item = m_UIObjects[j];
					if( item == null || item.Equals(null) )
						continue;
					
					Vector3 v = item.gameObject.transform.localPosition;
					v[i] -= fBias;
					item.gameObject.transform.localPosition = v;
				}
				break;
			case Alignment_Type.Right:
			case Alignment_Type.Upper:
				// Shifting by the whole span makes the items end at the origin. Left and Lower
				// need no shift.
				fBias = fTotalOccupied - fSpacing - fOffset;
				for (int j=0;j<kCount;++j) {
					IContainerItem item = m_UIObjects[j];
					if( item == null || item.Equals(null) )
						continue;
					
					Vector3 v = item.gameObject.transform.localPosition;	
					v[i] -= fBias;
					item.gameObject.transform.localPosition = v;
				}
				break;
			}
		}
	}

	/// <summary>
	/// `Invoke` calls the method by name after the delay, and the layout then runs without
	/// recursion.
	/// </summary>
	public void UpdatePosition(float fDelay) {
		Invoke( "UpdatePosition", fDelay );
	}
	
	public void UpdatePosition () {
		UpdatePosition(false);
	}

	/// <summary>
	/// Null or inactive items measure 0, which is why the layout adds no spacing after them.
	/// </summary>
	protected float GetRealSize(IContainerItem item, int axis) {
		if( item == null || item.Equals(null) )
			return 0.0f;
		
		if( item.gameObject.activeSelf ) {
			// Get the bounds
			if( m_UserCollider ) {
				// Uses the world-space collider bounds, which already include the scale. If no
				// collider is found, the size is 0.
				Collider collider = item.gameObject.GetComponentInChildren<Collider>();
				if( collider != null )
					return collider.bounds.size[axis];
			}
			else {
				// Scaled by the item's `localScale` on that axis, since `GetSize` reports unscaled
				// extent.
				Transform tItem = item.gameObject.transform;
				return item.GetSize()[axis] * tItem.localScale[axis];
			}
		}
		
		return 0.0f;
	}

	/// <summary>
	/// Advances `fAcumulatedSpace` by `fSize` and returns the item's position: its start for
	/// Left/Lower, its midpoint for Center, its end for Right/Upper. Example: with 3 accumulated
	/// and size 2, these are 3, 4 and 5, and 5 remains accumulated. Any other alignment returns 0
	/// and does not advance.
	/// </summary>
	protected float CalculateSpace(Alignment_Type anchor, ref float fAcumulatedSpace, float fSize) {
		float fValue = 0.0f;
		switch( anchor ) {
			case Alignment_Type.Center:
				// Calculate current position
				fAcumulatedSpace += fSize * 0.5f;
				fValue = fAcumulatedSpace;
				// Xj+1 = xj + wj (conside width !)
				fAcumulatedSpace += fSize * 0.5f;
			break;

			case Alignment_Type.Left:
			case Alignment_Type.Lower:
				fValue = fAcumulatedSpace;
				fAcumulatedSpace += fSize;
			break;

			case Alignment_Type.Right:
			case Alignment_Type.Upper:
				fAcumulatedSpace += fSize;
				fValue = fAcumulatedSpace;
			break;
		}
		
		return fValue;
	}

	public void UpdateOnceOnEnable() {
		m_bUpdateOnce = true;
	}
	
	/// <summary>
	/// Appends at the end and returns the new count, which is one more than the item's index, or -1
	/// on failure.
	/// </summary>
	public int AddItem(GameObject go, bool bUpdate = true) {
		InitList();
		if(InsertItem(go, GetCount(), bUpdate))
			return GetCount();
		
		return -1;
	}
	
	public int AddItem(IContainerItem item, bool bUpdate = true) {
		InitList();
		if(InsertItem(item, GetCount(), bUpdate))
			return GetCount();
		
		return -1;
	}
	
	public bool InsertItem (GameObject go, int position, bool bUpdate) {
		if( position < 0 )
			return false;

		IContainerItem item = (IContainerItem) go.GetComponent(typeof(IContainerItem));
		if( item == null )
			return false;
		
		return InsertItem(item, position, bUpdate);
	}
	
	/// <summary>
	/// A position past the end is clamped, so the item is appended. The item is reparented under
	/// this transform.
	/// </summary>
	public bool InsertItem (IContainerItem item, int position, bool bUpdate) {
		if( position < 0 )
			return false;
		
		InitList();
		position = Math.Min(position, m_UIObjects.Count);
		m_UIObjects.Insert(position, item);
		
		item.gameObject.transform.parent = transform;

		if (bUpdate) UpdatePosition();
		
		return true;
	}
		
	/// <summary>
	/// Removes the item from the list. Unless `bDestroy` is set, its GameObject stays in the scene
	/// and keeps its parent.
	/// </summary>
	public bool RemoveItem (int position, bool bDestroy, bool bUpdate) {
		if( position < 0 || position >= m_UIObjects.Count )
			return false;
		
		IContainerItem item = m_UIObjects[position];
		m_UIObjects.RemoveAt(position);
		
		if( bDestroy )
			Destroy(item.gameObject);

		if (bUpdate) UpdatePosition();
		
		return true;
	}
	
	public bool RemoveItem (GameObject go, bool bDestroy, bool bUpdate) {
		InitList();
		int kCount = m_UIObjects.Count;
		for( int i=0;i<kCount;i++) {
			IContainerItem item = m_UIObjects[i];
			if( item != null && go == item.gameObject )
				return RemoveItem(i, bDestroy, bUpdate);
		}
		
		return false;
	}
	
	/// <summary>
	/// Destroys the items' GameObjects first if asked, then empties the list. The serialized array
	/// is left as it is.
	/// </summary>
	public void Clear (bool bDestroy = true)
	{
		if( bDestroy && m_UIObjects != null )
			for (int i=0;i<m_UIObjects.Count;++i)
				Destroy(m_UIObjects[i].gameObject);
		
		if( m_UIObjects != null )
			m_UIObjects.Clear ();
	}
	
	public int GetCount() {
		if( m_UIObjects != null )
			return m_UIObjects.Count;
		
		return 0;
	}
	
	public IContainerItem GetItem(int iIndex) {
		if( iIndex < 0 || iIndex >= m_UIObjects.Count )
			return null;
		
		return m_UIObjects[iIndex];
	}
	
    /// <summary>
    /// Returns `default(T)` when the index is out of range or the item is not a `T`.
    /// </summary>
    public T GetItem<T>(int iIndex) where T:IContainerItem
    {
        IContainerItem item = GetItem(iIndex);
        if( item is T )
            return (T) item;
        else 
            return default(T);
    }
    
	#region INTERFACE
	/// <summary>
	/// Exposes this component's own GameObject through the interface, so containers can be nested
	/// as items of other containers.
	/// </summary>
	GameObject IContainerItem.gameObject { get { return this.gameObject; }}
	#endregion
}
