namespace PowerUpDrop
{
	/// <summary>
	/// Reports the power-up drops and pickups to the game's server.
	/// </summary>
	public interface IServerSideInterface
	{
		void InformAboutDrop( DropSystem.IDrop<IEffect> effect );

		void InformAboutPickup( IEffect effect );
	}
}
