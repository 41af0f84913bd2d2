/*
 * Lays out UI elements in depth while the scene is being edited, and removes itself once play mode
 * starts. Each editor frame, Update first has Init rescan the panel manager's root hierarchy and
 * any "Resources (Editor)" object for IGUIBase components, then has AdjustPositions move them.
 * AdjustPositions pushes every collected element back to the inactive z range, then pulls the
 * active list forward to the front.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class VelsaniaEZUILayerManager : MonoBehaviour {
		
	public float					 ZDistance			= 3.0f;
	public float					 InactiveZPos		= 20.0f;
	public float					 ActiveZDistance	= 2.0f;
	public float					 ActiveZPos			= 0.0f;
	public UIPanelManager			 m_PanelManager		= null;
	public UnityEngine.Transform[]	 m_vActiveUI		= null;
	public UnityEngine.Transform[]	 m_vAllUI			= null;
	public UnityEngine.Vector2		 BasePosition		= new UnityEngine.Vector2(0.0f, 0.0f);

	protected bool					 m_bChanged			= false;
	protected int					 m_iAllGuiCount		= 0;
	protected UnityEngine.Transform[]m_vLatestActive	= null;


	// Use this for initialization
	void Start(){		
		// In play mode the object is destroyed, so the layering only ever runs in the editor.
		if(UnityEngine.Application.isPlaying) Destroy(gameObject);
		m_iAllGuiCount		= 0;
		m_vLatestActive		= null;
		m_bChanged			= true;
	}

	void Update(){
		if(UnityEngine.Application.isPlaying) return;
		// Init runs before AdjustPositions each frame, so newly added UI elements get placed
		// without any manual refresh.
		Init();
		AdjustPositions();
	}

	// collect all UI elements below the panel manager's root
	void Init(){
				
		if(m_PanelManager == null) m_PanelManager = UIPanelManager.instance;
		// With no panel manager at all, m_vAllUI keeps whatever it held before.
		if(m_PanelManager == null) return;
		
		// find all UI elements (expensive!)
		UnityEngine.GameObject go = m_PanelManager.transform.root.gameObject;
		m_vAllUI			= GetAllIGUIBaseWithoutWarningAtUnityConsole( go );
		
		// also find resource preview
		go				= UnityEngine.GameObject.Find("Resources (Editor)");
		// The preview elements are appended after the root's elements and so get the higher
		// inactive z values.
		if(go != null) m_vAllUI =  UtilityScript.Merge(new UnityEngine.Transform[][] {m_vAllUI, GetAllIGUIBaseWithoutWarningAtUnityConsole( go ) } );
	}
	
	// set latest z positions according to this pattern:
	/*  
	 *  z
	 *  0		<- Active[0]
	 *  -2 		<- Active[1]
	 *  -4 		<- Active[2]
	 *  .  		.
	 *  20		<- AllUI[0]
	 *	23		<- AllUI[1]
	 *  26		<- AllUI[2]
	 *  .		.
	 *  .		.
	 * 
	 */
	public void AdjustPositions(){
		// first place inactive UIs at the z-distance of 20
		if(m_vAllUI == null || m_vAllUI.Length <= 0 || m_vActiveUI == null || m_vActiveUI.Length <= 0) return;
		// Only non-null entries advance the counter, so nulls leave no gaps: with the defaults,
		// the third non-null element sits at z 20 + 2*3 = 26.
		int iActive = 0;
		foreach( UnityEngine.Transform tUI in m_vAllUI){
			if(tUI == null) continue; // skip if null
			UnityEngine.Vector3 pos		= new UnityEngine.Vector3(BasePosition.x, BasePosition.y, InactiveZPos + (iActive * ZDistance));
			tUI.localPosition	= pos;	
			SetEnabledIfPopup( tUI.gameObject, false);
			iActive++;
		}
		
		// Active elements were also placed in the loop above; here they are moved to z 0, -2, -4
		// and so on, in front of the inactive ones.
		iActive = 0;
		for(int i=0;i<m_vActiveUI.Length;i++){
			if(m_vActiveUI[i] != null){
				// check if still actually an UI-element
				if(m_vActiveUI[i].GetComponent(typeof(IGUIBase)) == null){
					// The entry is cleared in the inspector array, keeps its inactive z and takes
					// no front slot.
					m_vActiveUI[i]	= null;
					continue;
				}
				UnityEngine.Vector3 pos		= new UnityEngine.Vector3(BasePosition.x, BasePosition.y, ActiveZPos + (iActive * -ActiveZDistance));
				m_vActiveUI[i].localPosition= pos;
				SetEnabledIfPopup( m_vActiveUI[i].gameObject, true );
				iActive++;
			}
		}
	}
	
	protected UnityEngine.Transform[] GetAllIGUIBaseWithoutWarningAtUnityConsole( UnityEngine.GameObject go){
		// The true argument includes inactive children, and a GameObject with two IGUIBase
		// components yields its transform twice.
		UnityEngine.Component[] comps = go.GetComponentsInChildren<UnityEngine.Component>(true);
		List<UnityEngine.Transform> result = new List<UnityEngine.Transform>();
		foreach( UnityEngine.Component comp in comps){
			if(!( comp is IGUIBase)) continue;
			result.Add(comp.transform);
		}
		return result.ToArray();
	}

	protected void SetEnabledIfPopup( UnityEngine.GameObject uiGameObject, bool bEnabled){
	}
}
