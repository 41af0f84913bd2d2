// Stand-in for the EZ GUI asset (Above & Beyond Software): UISlider, a value from 0 to 1 set by
// dragging a knob along the slider's width. Setting the value moves the knob and calls the value
// changed delegates.
using UnityEngine;

public class UISlider : AutoSpriteControlBase
{
	/// <summary>
	/// Value at start.
	/// </summary>
	public float defaultValue = 0f;

	[SerializeField]
	protected SpriteRoot m_pKnob;

	protected float m_fValue = 0f;
	protected bool m_bValueSet = false;

	public override void Start()
	{
		base.Start();
		if ( !m_bValueSet )
		{
			m_fValue = Mathf.Clamp01( defaultValue );
		}
		PlaceKnob();
	}

	/// <summary>
	/// The knob's sprite; a plain one is made under the slider when none was set up.
	/// </summary>
	public SpriteRoot GetKnob()
	{
		if ( m_pKnob == null )
		{
			GameObject go = new GameObject( name + " - Knob" );
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			m_pKnob = go.AddComponent<SimpleSprite>();
			PlaceKnob();
		}
		return m_pKnob;
	}

	public float Value
	{
		get { return m_fValue; }
		set
		{
			m_bValueSet = true;
			float fValue = Mathf.Clamp01( value );
			if ( fValue == m_fValue )
			{
				PlaceKnob();
				return;
			}
			m_fValue = fValue;
			PlaceKnob();
			CallValueChanged();
		}
	}

	protected void PlaceKnob()
	{
		if ( m_pKnob == null )
		{
			return;
		}
		Vector3 vPos = m_pKnob.transform.localPosition;
		vPos.x = -width * 0.5f + width * m_fValue;
		m_pKnob.transform.localPosition = vPos;
	}

	/// <summary>
	/// A drag moves the value by the finger's move over the slider's width.
	/// </summary>
	public override void OnInput( ref POINTER_INFO ptr )
	{
		if ( !TakesInput() )
		{
			return;
		}
		base.OnInput( ref ptr );
		if ( ( ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG || ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG_MOVE ) && width > 0f )
		{
			Value = m_fValue + ptr.inputDelta.x / width;
		}
	}
}
