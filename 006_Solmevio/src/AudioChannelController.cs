/// <summary>
/// Audio channels: how many instances of a sound of that channel may play at once.
/// </summary>
public static class AudioChannelController
{
	public static class CHANNEL
	{
		public const int SFX_TOWER = 2;
	}
}
