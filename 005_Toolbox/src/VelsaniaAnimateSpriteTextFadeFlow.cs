/*
 * Fades a SpriteText in piece by piece. Each entry of the mesh color array gets its original alpha
 * scaled by its own eased 0-to-1 progress, and the entries begin one after another so the fade
 * sweeps across the text. Start reads the colors and counts through UpdateMeshInfo and registers
 * the animation with EZAnimator. DoAnim recomputes and pushes every alpha each tick and broadcasts
 * OnVelsaniaFadeFlow, and _end sets full alpha and broadcasts again.
 */
using UnityEngine;

/// <summary>
/// Fade animations for sprite text
/// </summary>
public class VelsaniaAnimateSpriteTextFadeFlow : EZAnimation
{
	//****** VARIABLES ******//

	private const int COLOR_PER_CHARACTER = 2;	// color per character.

	protected SpriteText sprite;					// where the sprite is stored.

	protected Color[] m_vColor;						// stores current colors.

	protected Color[] m_vOriginalColor;				// stores the original colors.

	protected float m_fCharacterFlow;				// stores how much to flow the animation.

	protected float m_fTimePerCharacter;			// time required to go through a single character in the characer chain.

	protected int m_iTotalCharacters;				// total characters in the sprite.

	//****** MAIN INTERFACE ******//

	public VelsaniaAnimateSpriteTextFadeFlow()
	{
		type = ANIM_TYPE.VelsaniaAnimateSpriteTextFadeFlow;
	}

	public override void Clear()
	{
		base.Clear();
		m_vColor = null;
		m_vOriginalColor = null;
		sprite = null;
	}

	public override object GetSubject()
	{
		return sprite;
	}

	public override void _end()
	{
		if (sprite != null)
		{
			sprite.SetColorAlpha( 1f );
			BroadcastMessage( sprite, "OnVelsaniaFadeFlow" );
		}
		base._end();
	}

	protected override void DoAnim()
	{
		if (sprite == null)
		{	
			_stop();
			return;
		}

		float currTime = 0f;
		// Stretching time by (1 + flow/total) makes the last entry finish exactly at the duration.
		// Example: duration 2 with 5 character meshes gives total 10 and 0.2 s per entry, and flow
		// 1 becomes 2, so each entry fades over 0.4 s. At time 2 the scaled time is 2.4; the last
		// entry starts at 2.0 and has had exactly 0.4 s.
		float txtClrTimeElapse = timeElapsed + timeElapsed * (m_fCharacterFlow / m_iTotalCharacters);
		float fTimeRequired = m_fTimePerCharacter * m_fCharacterFlow;

		for( int i = 0; i < m_iTotalCharacters; ++i )
		{
			// Entry i starts fading once the scaled time passes (i+1) time slices.
			currTime += m_fTimePerCharacter;
			float elapsedPerChar = txtClrTimeElapse - currTime;
			float t;

			if( elapsedPerChar <= 0f )
			{
				t = 0f;
			}
			else if( elapsedPerChar > fTimeRequired )
			{
				t = 1f;
			}
			else 
			{
				t = interpolator( elapsedPerChar, 0f, 1f, fTimeRequired );
			}

			int index = i * COLOR_PER_CHARACTER;
			int index2;
			for( int j = 0; j < COLOR_PER_CHARACTER; ++j )
			{
				index2 = index + j;
				// t scales the stored original alpha, so entries that began partly transparent
				// never exceed their original alpha.
				m_vColor[ index2 ].a = m_vOriginalColor[ index2 ].a * t;
			}
		}

		sprite.SetMeshColors( m_vColor );

		BroadcastMessage( sprite, "OnVelsaniaFadeFlow" );
		return;
	}

	//****** STATIC INTERFACE ******//

	public static VelsaniaAnimateSpriteTextFadeFlow Do( SpriteText sub, float fCharacterFlow, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		VelsaniaAnimateSpriteTextFadeFlow a = (VelsaniaAnimateSpriteTextFadeFlow)EZAnimator.instance.GetAnimation( ANIM_TYPE.VelsaniaAnimateSpriteTextFadeFlow );
		a.Start( sub, fCharacterFlow, interp, dur, delay, startDel, del );
		
		return a;
	}

	public override bool Start( GameObject sub, AnimParams parms )
	{
		if (sub == null)
		{
			return false;
		}

		sprite = (SpriteText)sub.GetComponent( typeof(SpriteText) );
		if (sprite == null)
		{
			return false;
		}

		pingPong = parms.pingPong;
		restartOnRepeat = parms.restartOnRepeat;
		repeatDelay = parms.repeatDelay;
		
		Start( sprite, parms.floatVal,
				GetInterpolator( parms.easing ), parms.duration, parms.delay, null, parms.transition.OnAnimEnd );

		return true;
	}

	public void Start(SpriteText sub, float fCharacterFlow, 
						Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		sprite = sub;

		fCharacterFlow = Mathf.Max( fCharacterFlow, 0f );
		// Negative flow was clamped to 0 above; dividing by 0.5 doubles the value.
		m_fCharacterFlow = fCharacterFlow/0.5f;

		interpolator = interp;
		duration = dur;
		m_wait = delay;
		completedDelegate = del;
		startDelegate = startDel;
		StartCommon();
		UpdateMeshInfo();
		
		EZAnimator.instance.AddAnimation( this );

		// With no delay the first frame is drawn at once. If no time has elapsed, every entry gets
		// t of 0 and the text is hidden before the first tick.
		if( delay == 0.0f )
		{
			DoAnim();
		}
	}

	public void Start()
	{
		if (sprite == null)
		{
			return;
		}
		
		direction = 1.0f;
		timeElapsed = 0.0f;
		wait = m_wait;

		UpdateMeshInfo();

		EZAnimator.instance.AddAnimation( this );
	}

	protected void UpdateMeshInfo()
	{
		m_vColor = sprite.GetMeshColors();
		m_vOriginalColor = sprite.GetMeshColors();
		m_iTotalCharacters = sprite.GetCharacterMeshCount();
		// The total counts color entries, two per character mesh, not characters.
		m_iTotalCharacters *= COLOR_PER_CHARACTER;
		// Each entry's time slice is a share of the duration, so UpdateMeshInfo must run after
		// duration is set.
		m_fTimePerCharacter = Mathf.Abs(duration)/m_iTotalCharacters;
	}
}
