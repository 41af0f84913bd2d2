/// <summary>
/// The debug text a building gives about itself; each building class appends its own lines.
/// </summary>
public class BuildingInformation
{
	public string m_sInfo;
}
