/*
 * Progress bar that snaps each value written to Value into one of six steps before storing it.
 */
using UnityEngine;


public class UnitsProgressBar : UIProgressBar
{
	public override float Value
	{
		get
		{	
			return base.Value; 
		}
		set 
		{
			float fNewProgres = this.GetCampStatePercentage(value);
			base.Value = fNewProgres;
		}
	}

	/// <summary>
	/// For example, 0.3 becomes 0.4; values below 0.01 become 0, and values of 0.99 or more become
	/// 1.
	/// </summary>
	protected float GetCampStatePercentage(float fPercentage)
	{
		float fRet = 0;
		
		if(fPercentage<0.01f) 
		{
			fRet = 0;
		}
		else if(fPercentage<0.25f) 
		{
			fRet = 0.2f;
		}
		else if(fPercentage<0.5f) 
		{
			fRet = 0.4f;
		}
		else if(fPercentage<0.75f) 
		{
			fRet =  0.6f;
		}
		else if(fPercentage<0.99f) 
		{
			fRet =  0.8f;
		}
		else
		{
			fRet =  1.0f;
		}

		return fRet;
	}
}
