/*
 * Base class for named segment validators. A subclass supplies GetValue, the base caches that
 * value for a cooldown measured in DateTime ticks, and IsInSegment tests the cached value against
 * a rule string with the static IsValueInSegment parser. A cooldown set through SetCooldown takes
 * precedence over PlayerSegmentSystem's default.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using Debug = UnityEngine.Debug;

[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
public abstract class PlayerSegmentSystemValidator 
{
	public string m_sName;
	/// <summary>
	/// Null means use the system default; 0 recomputes on every read, a positive value recomputes
	/// once that many ticks have passed, and a negative value computes once and then keeps the
	/// result.
	/// </summary>
	protected long? m_iCooldown;
	/// <summary>
	/// UTC tick time of the last computation; 0 means never computed.
	/// </summary>
	protected long m_iLatestCache;
	protected object m_pCachedValue;

	public abstract object GetValue();

	protected PlayerSegmentSystemValidator()
	{

	}
	
	public object GetValueCache()
	{
		object pResult;
		if(IsCacheExpired())
		{
			pResult = GetValue();
			m_iLatestCache = GetTimeNow();
			m_pCachedValue = pResult;
		}
		else
		{
			pResult = m_pCachedValue;
		}
		return pResult;
	}
	
	public bool IsInSegment(string sParameters)
	{
		object pData = GetValueCache();
		return IsValueInSegment(pData, sParameters);
	}

	/// <summary>
	/// Converts seconds to ticks (1 s is 10,000,000) and zeroes the timestamp so the next read
	/// recomputes.
	/// </summary>
	public void SetCooldown(float fCooldown)
	{
		this.m_iCooldown = (long)(1e7f * fCooldown);
		m_iLatestCache = 0;
	}
	
	protected long GetTimeNow()
	{
		return DateTime.UtcNow.Ticks;
	}
	
	/// <summary>
	/// With no cooldown of its own, this reads PlayerSegmentSystem.GetInstance(). Example: with
	/// 30,000,000 ticks (3 s), a value cached at tick T is reused until T+30,000,000.
	/// </summary>
	protected bool IsCacheExpired()
	{
		bool bIsExpired = false;
		long iCoolDown;
		if(m_iCooldown.HasValue)
		{
			iCoolDown = m_iCooldown.Value;
		}
		else
		{
			iCoolDown = PlayerSegmentSystem.GetInstance().GetDefaultCooldown();
		}

		if(iCoolDown == 0)
		{
			bIsExpired = true;
		}
		else if(iCoolDown > 0)
		{
			if(m_iLatestCache <= 0)
			{
				bIsExpired = true;
			}
			else
			{
				long iDeltaTicks = GetTimeNow() - m_iLatestCache;
				if(iDeltaTicks >= iCoolDown)
				{
					bIsExpired = true;
				}
			}
		}
		else if(iCoolDown < 0)
		{
			if(m_iLatestCache == 0)
			{
				bIsExpired = true;
			}
			else
			{
				//Never will be expired
				bIsExpired = false;
			}
		}
		
		return bIsExpired;
	}
	
	#region [Static method]
	[Obsolete("Please, use UtilityScript.IsValueInValidation instead.")]
	public static bool IsValueInSegment(object pValue, string sValidationParameters)
	{
		bool bResult = false;
		if(sValidationParameters != null)
		{
			sValidationParameters = sValidationParameters.Trim();
		}
		if(string.IsNullOrEmpty(sValidationParameters))
		{
			bResult = true;
		}
		else
		{
			if(pValue == null)
			{
				bResult = false;
			}
			else
			{
				//Inverse flag
				bool bIsInvertedRule = false;
				// The prefix is stripped before recursing, so for [1, 3] with "not 3" the element
				// match succeeds and the inversion then makes the result false.
				if(sValidationParameters.IndexOf("not", StringComparison.OrdinalIgnoreCase) == 0)
				{
					bIsInvertedRule = true;
					sValidationParameters = sValidationParameters.Substring("not".Length).TrimStart();
				}

				if(pValue.GetType().IsArray)
				{
					object[] vSegmentSource = (object[])pValue;
					
					//Complicated, this is OR condition
					bool bMatch = false;
					for(int i=0; i<vSegmentSource.Length; i++)
					{
						bool bSegmentValidation = IsValueInSegment(vSegmentSource[i], sValidationParameters);
						if(bSegmentValidation)
						{
							bMatch = true;
							break;
						}
					}
					if(bMatch)
					{
						bResult = true;
					}
				}
				else
				{
					//OR condition
					int iPipelinePosition = sValidationParameters.IndexOf(';');
					if(iPipelinePosition >= 0)
					{
						string[] vSubParamaters = sValidationParameters.Split(';');
						foreach(string sSubParamater in vSubParamaters)
						{
							if(IsValueInSegment(pValue, sSubParamater))
							{
								bResult = true;
								break;
							}
						}
					}
					else
					{
						//One of condition
						int iCommaPosition = sValidationParameters.IndexOf(',');
						if(iCommaPosition >= 0)
						{
							// Only the list items are trimmed, not the value text; e.g. 5 matches
							// "4, 5 ,6".
							string[] vOneOfList = sValidationParameters.Split(',');
							string sValueNeedToValidate = pValue.ToString();
							for(int i=0; i<vOneOfList.Length; i++)
							{
								string sTarget = vOneOfList[i].Trim();
								
								if(sValueNeedToValidate == sTarget)
								{
									bResult = true;
									break;
								}
							}
						}
						else
						{
							//Check in range, we found some '-' dash, and it is not in the first character
							//Ignore the first character due to negative value -x (-20, -0.0001,..) 
							int iDashPosition = sValidationParameters.IndexOf('-', 1);
							// Example: "-5--1" splits at index 2 into -5 and -1, and "10-*"
							// accepts any value of at least 10. Bounds other than * go through
							// double.Parse, so they must be invariant-culture numbers; a value
							// that does not parse as a number fails the rule.
							if(iDashPosition > 0)
							{
								double fValueData;				//The value for validation
								if(double.TryParse(Convert.ToString(pValue, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fValueData))
								{
									string sMinimumFormula;	//minimum formula
									string sMaximumFormula;	//maximum formula
									sMinimumFormula = sValidationParameters.Substring(0, iDashPosition);
									sMaximumFormula = sValidationParameters.Substring(iDashPosition + 1);
									bool bPassMinimum = false;
									bool bPassMaximum = false;
									
									if(sMinimumFormula == "*")
									{
										bPassMinimum = true;
									}
									else
									{
										double fMinimumValue = double.Parse(sMinimumFormula, CultureInfo.InvariantCulture);
										if(fValueData >= fMinimumValue)
										{
											bPassMinimum = true;
										}
										else
										{
											bPassMinimum = false;
										}
									}

									if(sMaximumFormula == "*")
									{
										bPassMaximum = true;
									}
									else
									{
										double fMaximumValue = double.Parse(sMaximumFormula, CultureInfo.InvariantCulture);
										if(fValueData <= fMaximumValue)
										{
											bPassMaximum = true;
										}
										else
										{
											bPassMaximum = false;
										}
									}

									if(bPassMinimum && bPassMaximum)
									{
										bResult = true;
									}
									else
									{
										bResult = false;
									}
								}
								else
								{
									bResult = false;
								}
							}
							else
							{
								//Check for single value
								string sValueNeedToValidate = pValue.ToString().Trim();

								if(sValueNeedToValidate == sValidationParameters)
								{
									bResult = true;
								}
								else
								{
									bResult = false;
								}
							}
						}
					}
				}

				//Inverse result if need to
				if(bIsInvertedRule)
				{
					bResult = !bResult;
				}
			}
		}
		return bResult;
	}
	#endregion

	//[Optional] debug purpose
	#region [Debugger]
	public virtual string DebuggerDisplay { get { return string.Format("Name=\"{0}\"", this.m_sName); } }
	#endregion
}
