/// <summary>
/// Marks the buildings that can't be destroyed or targeted in a battle (trash, traps, the daily
/// quest building): target seekers, skills and the battle result skip them.
/// </summary>
public interface IIndestructibleBuilding
{
}
