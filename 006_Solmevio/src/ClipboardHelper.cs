/// <summary>
/// The clipboard that text is copied to, for a developer to paste it elsewhere (SceneBuildingInfo
/// copies each saved building task). The device clipboard is not reached here: the last text
/// copied is kept.
/// </summary>
public static class ClipboardHelper
{
	private static string m_sClipBoard;

	public static void SetClipBoardString(string sText)
	{
		m_sClipBoard = sText;
	}
}
