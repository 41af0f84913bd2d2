using System.Text;

/// <summary>
/// Text to bytes and back: UTF-8, or the text's own UTF-16 characters.
/// </summary>
public class ByteConversor
{
	protected ByteConversor() { }

	public static byte[] StringToByte(string sText, bool useUTF8 = false)
	{
		return GetEncoding(useUTF8).GetBytes(sText);
	}

	public static string ByteToString(byte[] vBytes, bool useUTF8 = false)
	{
		return GetEncoding(useUTF8).GetString(vBytes);
	}

	protected static Encoding GetEncoding(bool useUTF8)
	{
		return useUTF8 ? Encoding.UTF8 : Encoding.Unicode;
	}
}
