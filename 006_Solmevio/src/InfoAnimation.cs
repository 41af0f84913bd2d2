/*
 * Shows floating text popups taken from a scene pool named "TextAnimatorPool". InfoAnimationConfig
 * bundles the timing, character size, text, colours and start and end positions. Show spawns a
 * sprite, moves it with a bounce, optionally tweens its colour, and at the same moment schedules a
 * fade-out and a despawn for after the move ends. The pool is looked up on the first GetAnimator
 * call and cached statically, so Clear and Reset do nothing before that.
 */
using UnityEngine;

public delegate void FinishInfoAnimation( SpriteText pSprite  );

public class InfoAnimationConfig{
	public float fTime;
	public float fDelay;

	public float fCharSize;

	public string sText;

	public Color pColorBegin;
	public Color pColorEnd;

	public Vector3 pStartPosition;
	public Vector3 pFinalPosition;

	/// <summary>
	/// Defaults: a one-second move with no delay, from the origin down to y -0.35, changing from
	/// yellow to red.
	/// </summary>
	public InfoAnimationConfig(){
		fTime = 1f;
		fDelay = 0f;
		sText = string.Empty;

		fCharSize = 0.6f;

		pColorBegin = Color.yellow;
		pColorEnd = Color.red;
		pFinalPosition = new Vector3(0f, -0.35f, 0f);
		pStartPosition = new Vector3(0f, 0f, 0f);
	}

	public InfoAnimationConfig( float _fTime, float _fDelay, float _fCharSize, string _sText, Color _pColorBegin, Color _pColorEnd, Vector3 _pStartPosition, Vector3 _pFinalPosition ){
		fTime = _fTime;
		fDelay = _fDelay;

		sText = _sText;
		fCharSize = _fCharSize;

		pColorBegin = _pColorBegin;
		pColorEnd = _pColorEnd;

		pStartPosition = _pStartPosition;
		pFinalPosition = _pFinalPosition;
	}
}

public class InfoAnimation {
	
	#region ATTRIBUTES

	protected static SpawnPool m_TextsPool = null;

	#endregion	

	#region CONSTRUCTOR

	public InfoAnimation(){
	}

	#endregion

	#region PUBLIC METHODS

	public static void Start(){
	}

	public static void Clear(){
		if( m_TextsPool != null ){
			m_TextsPool.Clear();
		}
	}

	public static void Reset(){
		if( m_TextsPool != null ){
			m_TextsPool.DespawnAll();
			m_TextsPool.ClearExcess();
		}
	}

	/// <summary>
	/// Returns null with a warning when the pool is not in the scene; the lookup is retried on
	/// later calls until it succeeds.
	/// </summary>
	public static SpriteText GetAnimator(){
		if( m_TextsPool == null ){
			if( !PoolManager.Pools.TryGetValue("TextAnimatorPool", out m_TextsPool) ){
				Debug.LogWarning("Please create a TextAnimatorPool in scene!");
				return null;
			}
		}
		return m_TextsPool.Spawn<SpriteText>();
	}

	public static SpriteText Show(InfoAnimationConfig pConfig){
		SpriteText pText = GetAnimator();
		// Also reached when the pool exists but Spawn returns null.
		if( pText == null ){
			Debug.LogWarning("Increase the TextAnimatorPool max capacity!");
			return null;
		}
		Show(pText, pConfig);
		return pText;
	}

	public static void Show(SpriteText pText, InfoAnimationConfig pConfig){
		pText.renderer.enabled = true;
		pText.Text = pConfig.sText;
		pText.SetCharacterSize(pConfig.fCharSize);
		
		AnimatePosition.Do( pText.gameObject, EZAnimation.ANIM_MODE.FromTo, 
		                   pConfig.pStartPosition, 
		                   pConfig.pFinalPosition,
		                   new EZAnimation.Interpolator( EZAnimation.bounceOut ), pConfig.fTime, pConfig.fDelay , null);
		// Called right away and not at the end; the fade and despawn it schedules are delayed by
		// fTime + fDelay.
		OnCompleted(pText, pConfig.fTime + pConfig.fDelay, pConfig.pColorEnd );

		// Equal begin and end colours skip the colour tween, leaving the fade-out as the only
		// colour change.
		if( pConfig.pColorBegin != pConfig.pColorEnd ){
			FadeText.Do(pText, EZAnimation.ANIM_MODE.FromTo, pConfig.pColorBegin, pConfig.pColorEnd, new EZAnimation.Interpolator( EZAnimation.linear ), pConfig.fTime, pConfig.fDelay, null);
		}
	}

	protected static void OnCompleted(SpriteText pText, float fDelay, Color cStartColor){
		// Skips the fade and despawn for a missing sprite or an inactive object.
		if(pText == null || !pText.gameObject.active){
			return;
		}
		Color cEndColor =  cStartColor;
		cEndColor.a = 0f;
		// The fade lasts 0.5s and the despawn comes 0.1s after it ends; with fTime 1 and fDelay
		// 0.5, the fade runs from 1.5s to 2.0s and the despawn happens at 2.1s.
		FadeText.Do(pText, EZAnimation.ANIM_MODE.FromTo, cStartColor , cEndColor, new EZAnimation.Interpolator( EZAnimation.linear ), 0.5f, fDelay, null);
		m_TextsPool.Despawn(pText.gameObject, fDelay + 0.6f);
	}

	#endregion
}
