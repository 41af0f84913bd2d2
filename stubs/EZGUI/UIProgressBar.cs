// Stand-in for the EZ GUI asset (Above & Beyond Software): UIProgressBar, a bar filled to a
// value from 0 to 1; the filled part is the sprite truncated on the right at the value.
using UnityEngine;

public class UIProgressBar : AutoSpriteControlBase, IFloatValue
{
	[SerializeField]
	protected float m_fValue = 0f;

	public override void Start()
	{
		base.Start();
		Value = m_fValue;
	}

	/// <summary>
	/// Fill from 0 to 1.
	/// </summary>
	public virtual float Value
	{
		get { return m_fValue; }
		set
		{
			m_fValue = Mathf.Clamp01( value );
			TruncateRight( m_fValue );
		}
	}
}
