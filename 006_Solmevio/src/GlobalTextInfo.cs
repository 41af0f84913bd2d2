/*
 * Queues short on-screen messages and shows at most three at a time as pooled SpriteText lines.
 * AddText and AddTextInfo only append to a queue. LateUpdate releases one queued message every
 * half second through CheckTexts, which moves each showing line to the next slot (or hides the one
 * in the last slot) and spawns the new line in slot 0. LateUpdate also hides any line once it has
 * been shown for two seconds. Start measures one line's height into a static field before any slot
 * position can be computed.
 */
using UnityEngine;
using System.Collections.Generic;

public class GlobalTextInfo : MonoBehaviour {

	/// <summary>
	/// Slot capacity: CheckTexts hides the line in slot MAX_TEXTS-1 (slot 2) instead of moving it,
	/// so at most three lines stay on screen.
	/// </summary>
	private const int MAX_TEXTS = 3;

	/// <summary>
	/// Minimum gap in seconds between two queued messages appearing.
	/// </summary>
	private const float ADD_TEXT_COOLDOWN = 0.5f;
	private const float TEXT_DURATION = 2f;
	private const float TEXT_ANIMATION_DURATION = 0.25f;

	private static GlobalTextInfo m_instance = null;

	/// <summary>
	/// Shared by every instance and measured only once, in the first Start that finds the pool;
	/// GetSlotPosition reads .Value, which throws while this is still null.
	/// </summary>
	protected static float? m_fSpriteHeight = null;
	protected static float? m_fPosZ = null;

	private static SpawnPool m_GlobalTextInfoPool = null;

	#region VARIABLES

	/// <summary>
	/// Counts down every frame and may go negative while the queue is empty, in which case the next
	/// queued message appears on the following frame.
	/// </summary>
	protected float m_fRemainingTime = 0f;
	/// <summary>
	/// Number of lines currently on screen; CheckTexts increments it, and both the timeout in
	/// LateUpdate and the last-slot hide decrement it.
	/// </summary>
	protected int m_iCurrentInfo = 0;

	/// <summary>
	/// Indexed by slot, with slot 0 holding the newest line; null entries are free slots.
	/// </summary>
	protected TextInfo[] m_vShowingTexts = new TextInfo[MAX_TEXTS+1];
	protected List<TextInfo> m_lTexts = new List<TextInfo>();

	#endregion

	/// <summary>
	/// Lazily creates a new GameObject carrying the component; ClearInstance only drops the
	/// reference, so the next call builds another object.
	/// </summary>
	public static GlobalTextInfo GetInstance() {
		if(m_instance == null){
			GameObject pObject = new GameObject("GlobalTextInfo");
			m_instance = pObject.AddComponent<GlobalTextInfo>();
		}
		return m_instance;
	}

	public static void ClearInstance(){
		m_instance = null;
	}

	/// <summary>
	/// Looks the pool up by name once and caches it; if it is missing, callers receive null and
	/// later Spawn or Despawn calls will fail.
	/// </summary>
	public static SpawnPool GetGlobalTextInfoPool(){
		if( m_GlobalTextInfoPool == null ){
			if( !PoolManager.Pools.TryGetValue("GlobalTextInfoPool", out m_GlobalTextInfoPool) ){
				Debug.LogError("\"GlobalTextInfoPool\" not Found! game will bug with Null Ref Exceptions!");
			}
		}
		return m_GlobalTextInfoPool;
	}

	#region MONO

	protected void Start(){
		if( !m_fSpriteHeight.HasValue ){
			SpawnPool pPool = GetGlobalTextInfoPool();
			if( pPool != null ){
				// Spawns a throwaway sprite just to read its font metrics, then returns it to the
				// pool at once.
				SpriteText pText = pPool.Spawn<SpriteText>();
				if(pText != null){
					m_fSpriteHeight = pText.BaseHeight * pText.lineSpacing;
					GetGlobalTextInfoPool().Despawn( pText.gameObject );
				}
			}
		}
	}

	protected void LateUpdate(){
		m_fRemainingTime -= Time.deltaTime;

		// A new message is placed only when the cooldown has expired and something is queued.
		if( m_fRemainingTime <= 0 && m_lTexts.Count > 0 ){
			CheckTexts();
		}

		TextInfo pInfo;
		for(int i = 0, iLen = m_vShowingTexts.Length; i < iLen; i++){
			pInfo = m_vShowingTexts[i];
			// Lifetime is measured from m_fBornTime, which SetSpriteText stamps when the sprite is
			// spawned.
			if( pInfo != null && Time.time - pInfo.m_fBornTime >= TEXT_DURATION ){
				AnimateHideText( pInfo.m_pSpriteText );
				m_iCurrentInfo--;
				m_vShowingTexts[i] = null;
			}
		}
	}

	#endregion

	// PUBLIC METHODS

	public void AddTextInfo(TextInfo info){
		m_lTexts.Add( info );
	}

	public TextInfo AddText(string sText, Color? cColor = null){
		if( !cColor.HasValue ){
			cColor = TextInfo.DEFAULT_COLOR;
		}
		TextInfo pInfo = new TextInfo(sText, cColor.Value);
		AddTextInfo( pInfo );
		return pInfo;
	}

	// PROTECTED METHODS

	protected void CheckTexts(){
		TextInfo pInfo;
		// Walks from the highest counted slot down to 0 so that each line moves into a slot whose
		// own line has already been handled; for example, with three lines showing, slot 2 is
		// hidden, then 1 moves to 2 and 0 moves to 1.
		for(int i = m_iCurrentInfo-1; i >= 0; i--){
			pInfo = m_vShowingTexts[i];
			if( pInfo == null ) continue;
			if( i == MAX_TEXTS-1 ){
				AnimateHideText( pInfo.m_pSpriteText );
				m_iCurrentInfo--;
			}else{
				AnimateTextSlot( pInfo.m_pSpriteText, i+1 );
				m_vShowingTexts[i+1] = pInfo;
			}
		}

		// ADD NEW TEXT INFO
		pInfo = m_lTexts[0];
		// Slot 0 is always overwritten here, because its previous line was moved to slot 1 in the
		// loop above.
		m_vShowingTexts[0] = pInfo;
		m_lTexts.RemoveAt(0);

		SpriteText pText = GetGlobalTextInfoPool().Spawn<SpriteText>();
		pInfo.SetSpriteText(pText);
	
		// CONFIG TRANSFORM
		Transform pTextTransform = pText.transform;
		// Parenting under the UI panel root makes the slot positions below relative to that
		// transform.
		pTextTransform.parent = UIPanelManager.instance.transform;
		pTextTransform.localPosition = GetSlotPosition(0);
		pTextTransform.localScale = Vector3.one;

		// SETUP TIMER
		m_fRemainingTime = ADD_TEXT_COOLDOWN;

		// ANIMATE SHOW TEXT
		AnimateShowText(pText);

		m_iCurrentInfo++;
	}

	// TWEEN METHODS

	protected void AnimateShowText(SpriteText sprite){
		AnimateScale.Do(
			sprite.gameObject, EZAnimation.ANIM_MODE.FromTo,
			Vector3.zero, Vector3.one,
			new EZAnimation.Interpolator( EZAnimation.cubicOut ), TEXT_ANIMATION_DURATION
		);
		VelsaniaFade.DoAlpha(
			sprite, EZAnimation.ANIM_MODE.FromTo,
			0f, 1f,
			new EZAnimation.Interpolator( EZAnimation.linear ), TEXT_ANIMATION_DURATION
		);
	}

	/// <summary>
	/// The scale-down lasts 0.5s and despawns the sprite through OnHideSprite at its end, unless
	/// bMaintainSpawnOnEnd is true; the alpha fade finishes earlier, after 0.25s.
	/// </summary>
	protected void AnimateHideText(SpriteText sprite, bool bMaintainSpawnOnEnd = false){
		EZAnimation.CompletionDelegate delOnHideSprite = bMaintainSpawnOnEnd ? null : OnHideSprite;
		AnimateScale.Do(
			sprite.gameObject, EZAnimation.ANIM_MODE.To,
			Vector3.zero,
			new EZAnimation.Interpolator( EZAnimation.cubicIn ), 0.5f,
			0f, null, delOnHideSprite
		);
		VelsaniaFade.DoAlpha(
			sprite, EZAnimation.ANIM_MODE.To,
			0,
			new EZAnimation.Interpolator( EZAnimation.linear ), TEXT_ANIMATION_DURATION
		);
	}

	protected void OnHideSprite( EZAnimation anim ){
		// The animation subject is the GameObject that was passed to AnimateScale.Do in
		// AnimateHideText.
		GameObject pGO = (GameObject)anim.GetSubject();
		if( pGO != null ){
			GetGlobalTextInfoPool().Despawn( pGO );
		}
	}

	protected void AnimateTextSlot(SpriteText sprite, int iSlot){
		Vector3 vNewPos = GetSlotPosition(iSlot );
		// The move takes 90% of the show duration (0.225s), so it completes before the new line's
		// own 0.25s show animation.
		AnimatePosition.Do(
			sprite.gameObject, EZAnimation.ANIM_MODE.To,
			vNewPos,
			new EZAnimation.Interpolator( EZAnimation.linear ), 0.9f*TEXT_ANIMATION_DURATION
		);
	}

	// OTHERS

	protected Vector3 GetSlotPosition(int iSlot){
		// Each slot sits one measured line height above the previous one; with a height of 20,
		// slot 2 is at y = 130 + 2*20 = 170.
		return new Vector3(0, 130 + iSlot * m_fSpriteHeight.Value, -600);
	}

	#region CLASSES

	/// <summary>
	/// Carries the text and colour while queued; the sprite and birth time are filled in only when
	/// CheckTexts displays it.
	/// </summary>
	public class TextInfo {

		public static readonly Color DEFAULT_COLOR = Color.white;

		public string m_sText;
		public Color m_cColor;
		
		public SpriteText m_pSpriteText;
		public float m_fBornTime = 0f;


		public TextInfo(string m_sText, Color cColor){
			this.m_sText = m_sText;
			this.m_cColor = cColor;
		}

		public void SetSpriteText(SpriteText sprite){
			m_pSpriteText = sprite;
			m_fBornTime = Time.time;
			sprite.Text = m_sText;
			sprite.SetColor(m_cColor);
		}
	}


	#endregion
}
