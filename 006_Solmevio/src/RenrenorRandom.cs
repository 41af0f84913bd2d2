/// <summary>
/// The game's random number generator: repeatable for a given seed, so a battle replays the same.
/// </summary>
public class RenrenorRandom : System.Random
{
	/// <summary>
	/// A generator seeded from the clock.
	/// </summary>
	public RenrenorRandom() : base() { }

	public RenrenorRandom(int iSeed) : base(iSeed) { }
}
