/// <summary>
/// A unit's skin. The number is the skin id of the collectables data and of the saves; Default is
/// 0, the skin every unit owns.
/// </summary>
public enum AvailableSkin
{
	Default = 0,
}
