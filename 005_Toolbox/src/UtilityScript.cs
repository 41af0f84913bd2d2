using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// General helpers: number and date formats, enums, arrays, random picks, transforms and text tags.
/// </summary>
public static class UtilityScript
{
	#region Number formats

	/// <summary>
	/// The number with thousands separated by commas ("1,234,567"); bShowSign puts "+" before a
	/// positive number.
	/// </summary>
	public static string ThousandFormat(this long lValue, bool bShowSign = false)
	{
		string sText = lValue.ToString("#,0", CultureInfo.InvariantCulture);
		return (bShowSign && lValue > 0) ? "+" + sText : sText;
	}

	public static string ThousandFormat(this int iValue, bool bShowSign = false)
	{
		return ThousandFormat((long)iValue, bShowSign);
	}

	/// <summary>
	/// As ThousandFormat, with up to two decimals ("1,234.5").
	/// </summary>
	public static string ThousandFormatFloat(float fValue, bool bShowSign = false)
	{
		string sText = fValue.ToString("#,0.##", CultureInfo.InvariantCulture);
		return (bShowSign && fValue > 0f) ? "+" + sText : sText;
	}

	/// <summary>
	/// A price with two decimals ("1.99").
	/// </summary>
	public static string DecimalFormat(float fValue)
	{
		return fValue.ToString("0.00", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Large numbers shortened: 1500 gives "1.5K", 2000000 gives "2M"; below 1000 the plain number.
	/// </summary>
	public static string AbbreviateNumber(long lValue)
	{
		float fValue = lValue;
		string sFormat = "{0}";
		AbbreviateFormat(ref fValue, ref sFormat);
		return string.Format(CultureInfo.InvariantCulture, sFormat, fValue);
	}

	/// <summary>
	/// A LokakiText format delegate: from 1000 up, divides the value and makes its "{0}" show one
	/// decimal at most followed by K, M or B.
	/// </summary>
	public static void AbbreviateFormat(ref float fValue, ref string sFormat)
	{
		string sSuffix = null;
		float fAbs = Mathf.Abs(fValue);
		if (fAbs >= 1000000000f)		{ fValue /= 1000000000f;	sSuffix = "B"; }
		else if (fAbs >= 1000000f)	{ fValue /= 1000000f;		sSuffix = "M"; }
		else if (fAbs >= 1000f)		{ fValue /= 1000f;			sSuffix = "K"; }

		if (sSuffix != null)
		{
			fValue = (float)Math.Floor(fValue * 10f) / 10f;
			sFormat = sFormat.Replace("{0}", "{0:0.#}" + sSuffix);
		}
	}

	#endregion

	#region Dates

	/// <summary>
	/// 1970-01-01 UTC, where Unix times count from.
	/// </summary>
	public static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// The UTC date of a Unix time (seconds since 1970-01-01 UTC).
	/// </summary>
	public static DateTime GetUnixDate(long lSeconds)
	{
		return UNIX_EPOCH.AddSeconds(lSeconds);
	}

	/// <summary>
	/// The Unix time (seconds since 1970-01-01 UTC) of a date; a local date is taken as local time.
	/// </summary>
	public static int ToUnixDate(DateTime pDate)
	{
		if (pDate.Kind == DateTimeKind.Local)
			pDate = pDate.ToUniversalTime();
		return (int)((pDate.Ticks - UNIX_EPOCH.Ticks) / TimeSpan.TicksPerSecond);
	}

	#endregion

	#region Enums

	/// <summary>
	/// The enum value named (or numbered) by sValue, any case; eDefault when it names none.
	/// </summary>
	public static T ConvertEnum<T>(this string sValue, T eDefault = default(T)) where T : struct
	{
		T eResult;
		if (!string.IsNullOrEmpty(sValue) && Enum.TryParse<T>(sValue.Trim(), true, out eResult) && Enum.IsDefined(typeof(T), eResult))
			return eResult;
		return eDefault;
	}

	/// <summary>
	/// The text of an enum value: the Lokaki text whose id its [LokakiID] gives (the iIndex-th id
	/// when it gives several), or the value's name when it has none.
	/// </summary>
	public static string GetEnumLokakiText(this Enum eValue, int iIndex = 0)
	{
		FieldInfo pField = eValue.GetType().GetField(eValue.ToString(), BindingFlags.Public | BindingFlags.Static);
		if (pField != null)
		{
			object[] vAttributes = pField.GetCustomAttributes(typeof(LokakiID), false);
			if (vAttributes.Length > 0)
			{
				int[] vIds = ((LokakiID)vAttributes[0]).GetIds();
				if (vIds != null && vIds.Length > 0)
					return Lokaki.GetText(vIds[Mathf.Clamp(iIndex, 0, vIds.Length - 1)]);
			}
		}
		return eValue.ToString();
	}

	/// <summary>
	/// The same as GetEnumLokakiText.
	/// </summary>
	public static string GetLokakiText(this Enum eValue, int iIndex = 0)
	{
		return GetEnumLokakiText(eValue, iIndex);
	}

	#endregion

	#region Arrays

	/// <summary>
	/// The arrays one after the other in one array; null arrays are skipped.
	/// </summary>
	public static T[] Merge<T>(params T[][] vArrays)
	{
		List<T> vResult = new List<T>();
		foreach (T[] vArray in vArrays)
		{
			if (vArray != null)
				vResult.AddRange(vArray);
		}
		return vResult.ToArray();
	}

	/// <summary>
	/// iCount items of vArray from iStart on.
	/// </summary>
	public static T[] GetSubArray<T>(T[] vArray, int iStart, int iCount)
	{
		T[] vResult = new T[iCount];
		Array.Copy(vArray, iStart, vResult, 0, iCount);
		return vResult;
	}

	/// <summary>
	/// The values written with sSeparator between them.
	/// </summary>
	public static string Join<T>(string sSeparator, params T[] vValues)
	{
		return string.Join(sSeparator, vValues);
	}

	/// <summary>
	/// The values as a list: sSeparator between them and sLastSeparator before the last
	/// ("A, B and C").
	/// </summary>
	public static string Join(string sSeparator, string sLastSeparator, string[] vValues)
	{
		if (vValues == null || vValues.Length == 0)
			return string.Empty;
		if (vValues.Length == 1)
			return vValues[0];
		return string.Join(sSeparator, vValues, 0, vValues.Length - 1) + sLastSeparator + vValues[vValues.Length - 1];
	}

	public static void Swap<T>(ref T a, ref T b)
	{
		T pSwap = a;
		a = b;
		b = pSwap;
	}

	/// <summary>
	/// Shuffles the array in place with the PRNGOrganizer scope sScope (an unseeded generator when
	/// it was never made), so a battle shuffles the same way in its replay.
	/// </summary>
	public static void Shuffle<T>(T[] vArray, string sScope)
	{
		System.Random pRandom = PRNGOrganizer.Instance.GetRNGScope(sScope) ?? new RenrenorRandom();
		for (int i = vArray.Length - 1; i > 0; --i)
		{
			int j = pRandom.Next(0, i + 1);
			Swap(ref vArray[i], ref vArray[j]);
		}
	}

	/// <summary>
	/// The objects that are active themselves; null ones are dropped too.
	/// </summary>
	public static GameObject[] RemoveInactiveObjects(GameObject[] vObjects)
	{
		List<GameObject> vResult = new List<GameObject>();
		foreach (GameObject pObject in vObjects)
		{
			if (pObject != null && pObject.activeSelf)
				vResult.Add(pObject);
		}
		return vResult.ToArray();
	}

	#endregion

	#region Random

	/// <summary>
	/// Any item of the array (default(T) when it is empty).
	/// </summary>
	public static T GetRandomValue<T>(T[] vValues)
	{
		if (vValues == null || vValues.Length == 0)
			return default(T);
		return vValues[UnityEngine.Random.Range(0, vValues.Length)];
	}

	/// <summary>
	/// An item drawn by weight: vProbability[i] is the chance of vValues[i], the chances summing to
	/// 1 (see NormalizeProbabilityArray).
	/// </summary>
	public static T GetRandomValue<T>(T[] vValues, float[] vProbability)
	{
		if (vValues == null || vValues.Length == 0)
			return default(T);

		float fRoll = UnityEngine.Random.value;
		float fSum = 0f;
		for (int i = 0; i < vValues.Length && i < vProbability.Length; ++i)
		{
			fSum += vProbability[i];
			if (fRoll < fSum)
				return vValues[i];
		}
		return vValues[Mathf.Min(vValues.Length, vProbability.Length) - 1];
	}

	/// <summary>
	/// Scales the weights in place so they sum to 1 (2 and 6 become 0.25 and 0.75). All-zero
	/// weights are left as they are.
	/// </summary>
	public static void NormalizeProbabilityArray(float[] vProbability)
	{
		float fSum = 0f;
		foreach (float f in vProbability)
			fSum += f;
		if (fSum <= 0f)
			return;
		for (int i = 0; i < vProbability.Length; ++i)
			vProbability[i] /= fSum;
	}

	#endregion

	#region Transforms and objects

	/// <summary>
	/// The first transform named sName under tParent, searched depth first; bLogIfMissing logs when
	/// none is found.
	/// </summary>
	public static Transform FindChild(Transform tParent, string sName, bool bLogIfMissing)
	{
		Transform tFound = FindChildRecursive(tParent, sName);
		if (tFound == null && bLogIfMissing)
			Debug.LogWarning("FindChild: no [" + sName + "] under [" + tParent.name + "]");
		return tFound;
	}

	static Transform FindChildRecursive(Transform tParent, string sName)
	{
		for (int i = 0; i < tParent.childCount; ++i)
		{
			Transform tChild = tParent.GetChild(i);
			if (tChild.name == sName)
				return tChild;
			Transform tFound = FindChildRecursive(tChild, sName);
			if (tFound != null)
				return tFound;
		}
		return null;
	}

	public static T[] GetComponentsInChildren<T>(GameObject pObject, bool bIncludeInactive) where T : Component
	{
		return pObject.GetComponentsInChildren<T>(bIncludeInactive);
	}

	/// <summary>
	/// Puts the transform and everything under it in the layer.
	/// </summary>
	public static void ChangeLayersRecursively(Transform tRoot, int iLayer)
	{
		tRoot.gameObject.layer = iLayer;
		for (int i = 0; i < tRoot.childCount; ++i)
			ChangeLayersRecursively(tRoot.GetChild(i), iLayer);
	}

	public static void ChangeLayersRecursively(Transform tRoot, string sLayer)
	{
		ChangeLayersRecursively(tRoot, LayerMask.NameToLayer(sLayer));
	}

	/// <summary>
	/// Activates (or deactivates) the transform and each of its parents up to tStop, which is left
	/// as it is.
	/// </summary>
	public static void RecursiveSetActiveParent(Transform tTransform, bool bActive, Transform tStop)
	{
		while (tTransform != null && tTransform != tStop)
		{
			tTransform.gameObject.SetActive(bActive);
			tTransform = tTransform.parent;
		}
	}

	public static void SetLocalPositionY(GameObject pObject, float fY)
	{
		Vector3 vPosition = pObject.transform.localPosition;
		vPosition.y = fY;
		pObject.transform.localPosition = vPosition;
	}

	/// <summary>
	/// The middle point of the positions.
	/// </summary>
	public static Vector3 Vector3Center(params Vector3[] vPositions)
	{
		Vector3 vSum = Vector3.zero;
		if (vPositions.Length == 0)
			return vSum;
		foreach (Vector3 v in vPositions)
			vSum += v;
		return vSum / vPositions.Length;
	}

	/// <summary>
	/// The angle brought into [0, 360).
	/// </summary>
	public static float PositiveAngle(float fAngle)
	{
		fAngle %= 360f;
		return fAngle < 0f ? fAngle + 360f : fAngle;
	}

	/// <summary>
	/// An instance of the prefab and its component T. A missing prefab, or one without T, gives
	/// null (the instance is then destroyed). The instance keeps the prefab's name unless
	/// bKeepCloneName, and survives level loads when bDontDestroyOnLoad.
	/// </summary>
	public static T SafeInstantiateResource<T>(GameObject pPrefab, bool bKeepCloneName = false, bool bDontDestroyOnLoad = false) where T : Component
	{
		if (pPrefab == null)
		{
			Debug.LogError("SafeInstantiateResource<" + typeof(T).Name + ">: no prefab");
			return null;
		}

		GameObject pInstance = (GameObject)UnityEngine.Object.Instantiate(pPrefab);
		T pComponent = pInstance.GetComponent<T>();
		if (pComponent == null)
		{
			Debug.LogError("SafeInstantiateResource: [" + pPrefab.name + "] has no " + typeof(T).Name);
			UnityEngine.Object.Destroy(pInstance);
			return null;
		}

		if (!bKeepCloneName)
			pInstance.name = pPrefab.name;
		if (bDontDestroyOnLoad)
			UnityEngine.Object.DontDestroyOnLoad(pInstance);
		return pComponent;
	}

	/// <summary>
	/// As above, with the prefab loaded from Resources at sPath.
	/// </summary>
	public static T SafeInstantiateResource<T>(string sPath, bool bKeepCloneName = false, bool bDontDestroyOnLoad = false) where T : Component
	{
		return SafeInstantiateResource<T>(Resources.Load(sPath) as GameObject, bKeepCloneName, bDontDestroyOnLoad);
	}

	#endregion

	#region Text

	/// <summary>
	/// The text up to its first blank.
	/// </summary>
	public static string GetFirstWord(string sText)
	{
		if (string.IsNullOrEmpty(sText))
			return string.Empty;
		string sTrimmed = sText.TrimStart();
		int iEnd = sTrimmed.IndexOfAny(new char[] { ' ', '\t', '\n', '\r' });
		return iEnd < 0 ? sTrimmed : sTrimmed.Substring(0, iEnd);
	}

	/// <summary>
	/// The text with its first sPart wrapped in a sprite text colour tag ("[#rrggbb]...[#]").
	/// </summary>
	public static string ParseColorOnce(string sText, Color cColor, string sPart)
	{
		if (string.IsNullOrEmpty(sText) || string.IsNullOrEmpty(sPart))
			return sText;
		int iIndex = sText.IndexOf(sPart, StringComparison.Ordinal);
		if (iIndex < 0)
			return sText;

		string sTag = "[#" + ToHexByte(cColor.r) + ToHexByte(cColor.g) + ToHexByte(cColor.b) + "]";
		return sText.Substring(0, iIndex) + sTag + sPart + "[#]" + sText.Substring(iIndex + sPart.Length);
	}

	static string ToHexByte(float f)
	{
		return Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255).ToString("x2");
	}

	/// <summary>
	/// The text in a rich text colour tag: "&lt;color=#rrggbb&gt;text&lt;/color&gt;".
	/// </summary>
	public static string RichTextParseColor(string sText, string sColor)
	{
		if (!sColor.StartsWith("#"))
			sColor = "#" + sColor;
		return "<color=" + sColor + ">" + sText + "</color>";
	}

	/// <summary>
	/// The text with every '&lt;' followed by a zero-width space, so rich text tags typed by a
	/// player show as typed instead of being applied.
	/// </summary>
	public static string RichTextDisableTags(string sText)
	{
		if (string.IsNullOrEmpty(sText))
			return sText;
		return sText.Replace("<", "<\u200B");
	}

	/// <summary>
	/// The lower-case hex MD5 of the text's UTF-8 bytes.
	/// </summary>
	public static string ToMD5(string sText)
	{
		using (MD5 pMD5 = MD5.Create())
		{
			byte[] vHash = pMD5.ComputeHash(Encoding.UTF8.GetBytes(sText));
			StringBuilder pBuilder = new StringBuilder(vHash.Length * 2);
			foreach (byte b in vHash)
				pBuilder.Append(b.ToString("x2"));
			return pBuilder.ToString();
		}
	}

	/// <summary>
	/// Starts a character-by-character fade-in of the label's text, fSecondsPerCharacter per
	/// character with fCharacterFlow characters fading at once.
	/// </summary>
	public static VelsaniaAnimateSpriteTextFadeFlow AnimateTextFlow(SpriteText pLabel, float fSecondsPerCharacter, float fCharacterFlow)
	{
		string sText = pLabel.Text ?? string.Empty;
		float fDuration = Mathf.Max(sText.Length, 1) * fSecondsPerCharacter;
		return VelsaniaAnimateSpriteTextFadeFlow.Do(pLabel, fCharacterFlow, new EZAnimation.Interpolator(EZAnimation.linear), fDuration, 0f, null, null);
	}

	#endregion

	#region Validation

	/// <summary>
	/// True when the value meets the rule text: empty rule = always; "not ..." inverts; "a;b" = a or
	/// b; "1,2,3" = one of; "min-max" = numeric range ("*" = open end); else equal as text. An
	/// array value passes when any of its items does. A null value fails a non-empty rule.
	/// </summary>
	public static bool IsValueInValidation(object pValue, string sRule)
	{
		if (sRule != null)
			sRule = sRule.Trim();
		if (string.IsNullOrEmpty(sRule))
			return true;
		if (pValue == null)
			return false;

		bool bInverted = false;
		if (sRule.IndexOf("not", StringComparison.OrdinalIgnoreCase) == 0)
		{
			bInverted = true;
			sRule = sRule.Substring("not".Length).TrimStart();
		}

		bool bResult = false;
		if (pValue is Array)
		{
			foreach (object pItem in (Array)pValue)
			{
				if (IsValueInValidation(pItem, sRule))
				{
					bResult = true;
					break;
				}
			}
		}
		else if (sRule.IndexOf(';') >= 0)
		{
			foreach (string sPart in sRule.Split(';'))
			{
				if (IsValueInValidation(pValue, sPart))
				{
					bResult = true;
					break;
				}
			}
		}
		else if (sRule.IndexOf(',') >= 0)
		{
			string sValue = pValue.ToString();
			foreach (string sOption in sRule.Split(','))
			{
				if (sValue == sOption.Trim())
				{
					bResult = true;
					break;
				}
			}
		}
		else if (sRule.Length > 1 && sRule.IndexOf('-', 1) > 0)
		{
			int iDash = sRule.IndexOf('-', 1);
			double dValue;
			if (double.TryParse(pValue.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
			{
				string sMin = sRule.Substring(0, iDash).Trim();
				string sMax = sRule.Substring(iDash + 1).Trim();
				bool bMin = sMin == "*" || dValue >= double.Parse(sMin, CultureInfo.InvariantCulture);
				bool bMax = sMax == "*" || dValue <= double.Parse(sMax, CultureInfo.InvariantCulture);
				bResult = bMin && bMax;
			}
		}
		else
		{
			bResult = pValue.ToString().Trim() == sRule;
		}

		return bInverted ? !bResult : bResult;
	}

	#endregion
}
