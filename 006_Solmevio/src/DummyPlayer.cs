/// <summary>
/// Adds no members, so it can be used anywhere a PlayerInfo is expected.
/// </summary>
public class DummyPlayer : PlayerInfo
{
    // Dummy player info. Used to save the name of the Dummy player only. All values shold be contant
}
