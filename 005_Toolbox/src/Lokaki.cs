using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's texts in every language, looked up by id or by key in the current language.
/// The table is the Lokakit text file (see SetLanguageDatabase for its format). Texts on screen
/// (ILokakiText) register here and are refreshed when the language or the table changes.
/// </summary>
public class Lokaki
{
	#region Languages

	/// <summary>
	/// The languages, named as the table's header, the saved settings and the server URLs name them.
	/// </summary>
	public enum LANGUAGES
	{
		English		= 0,
		BR			= 1,
		SP			= 2,
		TR			= 3,
		KR			= 4,
		_RUSSIAN	= 5,
		_ENGLISH	= 6,
	}

	#endregion

	#region Fields

	protected static LANGUAGES							m_eCurrentLanguage	= LANGUAGES.English;
	protected static List<LANGUAGES>					m_vIgnoreLanguages	= new List<LANGUAGES>();

	/// <summary>Texts by id: one entry per language column, null where the cell is empty.</summary>
	protected static Dictionary<int, string[]>			m_dTexts			= new Dictionary<int, string[]>();
	protected static Dictionary<string, int>			m_dKeys				= new Dictionary<string, int>();
	protected static List<LANGUAGES>					m_vColumns			= new List<LANGUAGES>();

	protected static List<KeyValuePair<string, Func<string>>>	m_vDynamicTags	= new List<KeyValuePair<string, Func<string>>>();
	protected static List<ILokakiText>					m_vTexts			= new List<ILokakiText>();

	#endregion

	protected Lokaki() { }

	#region Table

	/// <summary>
	/// Replaces the table with the Lokakit file's text. The file is tab-separated, one text per line:
	/// the first line is the header "ID", "KEY", then one column per language named as LANGUAGES
	/// names it (any order, any subset). Each other line holds the text's number, its key (may be
	/// empty) and its text in each language. In a cell, "\n" stands for a line break, "\t" for a tab
	/// and "\\" for a backslash. Empty lines and lines starting with '#' are skipped. An empty cell
	/// falls back to the English text. Registered texts are refreshed.
	/// </summary>
	public static void SetLanguageDatabase(string sData)
	{
		m_dTexts.Clear();
		m_dKeys.Clear();
		m_vColumns.Clear();

		if (sData != null)
		{
			string[] vLines = sData.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
			bool bHeader = true;
			for (int i = 0; i < vLines.Length; ++i)
			{
				string sLine = vLines[i];
				if (sLine.Length == 0 || sLine[0] == '#')
					continue;

				string[] vCells = sLine.Split('\t');
				if (bHeader)
				{
					bHeader = false;
					for (int c = 2; c < vCells.Length; ++c)
					{
						string sName = vCells[c].Trim();
						if (System.Enum.IsDefined(typeof(LANGUAGES), sName))
							m_vColumns.Add((LANGUAGES)System.Enum.Parse(typeof(LANGUAGES), sName));
						else
						{
							Debug.LogWarning("Lokaki: unknown language column [" + sName + "]");
							m_vColumns.Add((LANGUAGES)(-1));
						}
					}
					continue;
				}

				int iId;
				if (vCells.Length < 2 || !int.TryParse(vCells[0].Trim(), out iId))
				{
					Debug.LogWarning("Lokaki: bad line " + (i + 1));
					continue;
				}

				string[] vTexts = new string[m_vColumns.Count];
				for (int c = 0; c < vTexts.Length && c + 2 < vCells.Length; ++c)
				{
					if (vCells[c + 2].Length > 0)
						vTexts[c] = Unescape(vCells[c + 2]);
				}
				m_dTexts[iId] = vTexts;

				string sKey = vCells[1].Trim();
				if (sKey.Length > 0)
					m_dKeys[sKey] = iId;
			}
		}

		UpdateTexts();
	}

	protected static string Unescape(string sCell)
	{
		if (sCell.IndexOf('\\') < 0)
			return sCell;

		StringBuilder pBuilder = new StringBuilder(sCell.Length);
		for (int i = 0; i < sCell.Length; ++i)
		{
			char c = sCell[i];
			if (c == '\\' && i + 1 < sCell.Length)
			{
				char n = sCell[i + 1];
				if (n == 'n') { pBuilder.Append('\n'); ++i; continue; }
				if (n == 't') { pBuilder.Append('\t'); ++i; continue; }
				if (n == '\\') { pBuilder.Append('\\'); ++i; continue; }
			}
			pBuilder.Append(c);
		}
		return pBuilder.ToString();
	}

	#endregion

	#region Texts

	/// <summary>
	/// The text with this id in the language in use (English where that language has none).
	/// An id the table lacks gives string.Empty.
	/// </summary>
	public static string GetText(int iId)
	{
		string[] vTexts;
		if (!m_dTexts.TryGetValue(iId, out vTexts))
			return string.Empty;

		string sText = GetCell(vTexts, GetUsingLanguage());
		if (sText == null)
			sText = GetCell(vTexts, LANGUAGES.English);
		return sText ?? string.Empty;
	}

	/// <summary>
	/// The text with this key; a key the table lacks gives string.Empty.
	/// </summary>
	public static string GetText(string sKey)
	{
		int iId;
		if (sKey == null || !m_dKeys.TryGetValue(sKey, out iId))
			return string.Empty;
		return GetText(iId);
	}

	/// <summary>
	/// The id of the text with this key, or -1 when the table has none.
	/// </summary>
	public static int GetTextId(string sKey)
	{
		int iId;
		if (sKey == null || !m_dKeys.TryGetValue(sKey, out iId))
			return -1;
		return iId;
	}

	/// <summary>
	/// True when the table has a non-empty text with this id.
	/// </summary>
	public static bool HasText(int iId)
	{
		return GetText(iId).Length > 0;
	}

	protected static string GetCell(string[] vTexts, LANGUAGES eLanguage)
	{
		int iColumn = m_vColumns.IndexOf(eLanguage);
		if (iColumn < 0 || iColumn >= vTexts.Length)
			return null;
		return vTexts[iColumn];
	}

	#endregion

	#region Language

	public static LANGUAGES GetCurrentLanguage()
	{
		return m_eCurrentLanguage;
	}

	/// <summary>
	/// Sets the chosen language and refreshes the registered texts.
	/// </summary>
	public static void SetCurrentLanguage(LANGUAGES eLanguage)
	{
		m_eCurrentLanguage = eLanguage;
		UpdateTexts();
	}

	/// <summary>
	/// The language the texts are shown in: the chosen one, or English when it is ignored or the
	/// table has no column for it.
	/// </summary>
	public static LANGUAGES GetUsingLanguage()
	{
		if (m_vIgnoreLanguages.Contains(m_eCurrentLanguage))
			return LANGUAGES.English;
		if (m_vColumns.Count > 0 && !m_vColumns.Contains(m_eCurrentLanguage))
			return LANGUAGES.English;
		return m_eCurrentLanguage;
	}

	/// <summary>
	/// The language of the device, English when the game has no such language or it is ignored.
	/// </summary>
	public static LANGUAGES GetSystemLanguage()
	{
		LANGUAGES eLanguage;
		switch (Application.systemLanguage)
		{
			case SystemLanguage.Portuguese:	eLanguage = LANGUAGES.BR;		break;
			case SystemLanguage.Spanish:	eLanguage = LANGUAGES.SP;		break;
			case SystemLanguage.Turkish:	eLanguage = LANGUAGES.TR;		break;
			case SystemLanguage.Korean:		eLanguage = LANGUAGES.KR;		break;
			case SystemLanguage.Russian:	eLanguage = LANGUAGES._RUSSIAN;	break;
			default:						eLanguage = LANGUAGES.English;	break;
		}

		if (m_vIgnoreLanguages.Contains(eLanguage))
			eLanguage = LANGUAGES.English;
		return eLanguage;
	}

	/// <summary>
	/// Languages this build does not offer: they are never in use and the device language falls
	/// back to English.
	/// </summary>
	public static void AddIgnoreLanguage(LANGUAGES[] vLanguages)
	{
		foreach (LANGUAGES eLanguage in vLanguages)
		{
			if (!m_vIgnoreLanguages.Contains(eLanguage))
				m_vIgnoreLanguages.Add(eLanguage);
		}
		UpdateTexts();
	}

	#endregion

	#region Dynamic tags

	/// <summary>
	/// Registers a tag (e.g. "&lt;dPlayerName&gt;") that ReplaceDynamicTags replaces with what
	/// pValue gives at that moment.
	/// </summary>
	public static void AddDynamicTag(string sTag, Func<string> pValue)
	{
		m_vDynamicTags.Add(new KeyValuePair<string, Func<string>>(sTag, pValue));
	}

	public static void ClearDynamicTags()
	{
		m_vDynamicTags.Clear();
	}

	/// <summary>
	/// sText with every registered tag it holds replaced by the tag's current value.
	/// </summary>
	public static string ReplaceDynamicTags(string sText)
	{
		if (string.IsNullOrEmpty(sText))
			return sText;

		foreach (KeyValuePair<string, Func<string>> pTag in m_vDynamicTags)
		{
			if (sText.Contains(pTag.Key))
				sText = sText.Replace(pTag.Key, pTag.Value());
		}
		return sText;
	}

	#endregion

	#region Registered texts

	/// <summary>
	/// Registers a text shown on screen so it is refreshed when the language changes.
	/// </summary>
	public static void AddText(ILokakiText pText)
	{
		if (!m_vTexts.Contains(pText))
			m_vTexts.Add(pText);
	}

	public static void RemoveText(ILokakiText pText)
	{
		m_vTexts.Remove(pText);
	}

	protected static void UpdateTexts()
	{
		ILokakiText[] vTexts = m_vTexts.ToArray();
		foreach (ILokakiText pText in vTexts)
			pText.UpdateText();
	}

	#endregion
}
