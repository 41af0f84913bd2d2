/*
 * Extension methods turn FILES values into file names and paths by reading each member's
 * FileExtension attribute through reflection. Defaults are ".xml" and "GameSettings/": HeroConfigs
 * becomes "GameSettings/HeroConfigs.xml", BadWords becomes "GameSettings/BadWords.txt", and
 * Lokakit becomes "Lokaki/Lokakit.txt".
 */
using System;

public static class GameDataDownloaderFileExtension
{
	public static string GetFullName(this GameDataDownloader.FILES eFile)
	{
		return GetFileName(eFile);
	}

	public static string GetFullPathName(this GameDataDownloader.FILES eFile, bool bWithExtension = true)
	{
		return GetFilePath(eFile, bWithExtension);
	}

	/// <summary>
	/// Finds the enum field by its name and returns its first FileExtension attribute, or null when
	/// it has none.
	/// </summary>
	private static GameDataDownloader.FileExtension GetAttr(GameDataDownloader.FILES eFile)
	{
		Type eType = eFile.GetType();
		var memInfo = eType.GetMember(eFile.ToString());

		var attributes = memInfo[0].GetCustomAttributes(typeof(GameDataDownloader.FileExtension), false);
		if (attributes.Length > 0 && attributes[0] is GameDataDownloader.FileExtension)
			return (GameDataDownloader.FileExtension)attributes[0];
		return null;
	}

	public static string GetFileName(GameDataDownloader.FILES eFile)
	{
		string sExt = ".xml";
		var pAttr = GetAttr(eFile);
		if (pAttr != null)
			sExt = pAttr.m_sExtensionName;
		return eFile.ToString() + sExt;
	}

	/// <summary>
	/// With bWithExtension false, HeroConfigs gives "GameSettings/HeroConfigs".
	/// </summary>
	public static string GetFilePath(GameDataDownloader.FILES eFile, bool bWithExtension = true)
	{
		string sExt		= ".xml";
		string sDir		= "GameSettings/";

		var pAttr = GetAttr(eFile);
		if (pAttr != null)
		{
			if (pAttr.m_sExtensionName != null)
				sExt = pAttr.m_sExtensionName;

			if (pAttr.m_sPathDir != null)
				sDir = pAttr.m_sPathDir;
		}

		if (!bWithExtension) sExt = string.Empty;

		return sDir + eFile.ToString() + sExt;
	}
}
