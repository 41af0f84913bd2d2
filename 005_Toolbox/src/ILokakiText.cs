/// <summary>
/// Anything showing Lokaki texts; Lokaki calls UpdateText when the language changes.
/// </summary>
public interface ILokakiText
{
    void UpdateText();
}
