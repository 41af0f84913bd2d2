using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads and writes the game's files. A relative name is a file under
/// Application.persistentDataPath; a rooted path is used as it is. Folders are made as needed.
/// </summary>
public class FileManager
{
	protected FileManager() { }

	/// <summary>
	/// The full path of a file name.
	/// </summary>
	protected static string GetFullPath(string sName)
	{
		return Path.Combine(Application.persistentDataPath, sName);
	}

	#region Text

	/// <summary>
	/// The file's text (UTF-8), or null when it is missing or unreadable.
	/// </summary>
	public static string LoadFile(string sName)
	{
		byte[] vBytes = LoadFileBytes(sName, false);
		if (vBytes == null)
			return null;
		return Encoding.UTF8.GetString(vBytes);
	}

	/// <summary>
	/// Writes sData (UTF-8) to the file; false when it cannot be written.
	/// </summary>
	public static bool SaveFile(string sName, string sData)
	{
		return SaveFile(sName, Encoding.UTF8.GetBytes(sData ?? string.Empty));
	}

	#endregion

	#region Bytes

	/// <summary>
	/// The file's bytes, or null when it is missing or unreadable. bOldMethod names the layout of
	/// older builds, whose files sit at the same place: both read the same file.
	/// </summary>
	public static byte[] LoadFileBytes(string sName, bool bOldMethod)
	{
		string sPath = GetFullPath(sName);
		if (!File.Exists(sPath))
			return null;

		try
		{
			return File.ReadAllBytes(sPath);
		}
		catch (IOException pException)
		{
			Debug.LogError("FileManager: cannot read [" + sPath + "] " + pException.Message);
			return null;
		}
	}

	/// <summary>
	/// Writes vBytes to the file; false when it cannot be written or there is nothing to write (a
	/// download that failed serializes to null).
	/// </summary>
	public static bool SaveFile(string sName, byte[] vBytes)
	{
		if (vBytes == null)
			return false;
		string sPath = GetFullPath(sName);
		try
		{
			string sFolder = Path.GetDirectoryName(sPath);
			if (!string.IsNullOrEmpty(sFolder) && !Directory.Exists(sFolder))
				Directory.CreateDirectory(sFolder);
			File.WriteAllBytes(sPath, vBytes);
			return true;
		}
		catch (IOException pException)
		{
			Debug.LogError("FileManager: cannot write [" + sPath + "] " + pException.Message);
			return false;
		}
		catch (System.UnauthorizedAccessException pException)
		{
			Debug.LogError("FileManager: cannot write [" + sPath + "] " + pException.Message);
			return false;
		}
	}

	public static byte[] ReadAllBytes(string sName)
	{
		return File.ReadAllBytes(GetFullPath(sName));
	}

	public static void WriteAllBytes(string sName, byte[] vBytes)
	{
		SaveFile(sName, vBytes);
	}

	#endregion

	#region Files and folders

	public static bool Exists(string sName)
	{
		return File.Exists(GetFullPath(sName));
	}

	public static bool ExistsFile(string sName)
	{
		return Exists(sName);
	}

	public static void DeleteFile(string sName)
	{
		string sPath = GetFullPath(sName);
		if (File.Exists(sPath))
			File.Delete(sPath);
	}

	/// <summary>
	/// Deletes the folder and everything in it.
	/// </summary>
	public static void DeleteDirectory(string sName)
	{
		string sPath = GetFullPath(sName);
		if (Directory.Exists(sPath))
			Directory.Delete(sPath, true);
	}

	#endregion
}
