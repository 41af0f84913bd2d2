namespace PowerUpDrop
{
	/// <summary>
	/// The content of a power-up drop: the effect applied to the unit that collects it.
	/// </summary>
	public interface IEffect
	{
		/// <summary>
		/// The server's id of the drop, sent when it is dropped and when it is picked up.
		/// </summary>
		int Id { get; }

		void ApplyEffect( BaseUnity baseUnity );
	}
}
