/// <summary>
/// The engine's object layers; Default is layer 0.
/// </summary>
public enum Layers
{
	Default = 0,
}
