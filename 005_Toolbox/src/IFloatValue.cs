/// <summary>
/// Anything driven by one float: progress bars, counters, camera zoom (see AnimateFloatValue).
/// </summary>
public interface IFloatValue
{
    float Value
    {
        get;
        set;
    }
}
