/*
 * Segment validator whose value comes from the assigned m_funcValue delegate, or null when none is
 * set.
 */
using System;


public class PlayerSegmentSystemValidatorAction : PlayerSegmentSystemValidator
	{
		public Func<object> m_funcValue;

		public PlayerSegmentSystemValidatorAction()
		{
		}
		
		public override object GetValue()
		{
			if(m_funcValue != null)
            {
                return m_funcValue();
			}
			
			return null;
		}
	}
