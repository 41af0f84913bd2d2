using UnityEngine;

/// <summary>
/// Marks a whole screen of the GUI (a popup or a panel controller); VelsaniaEZUILayerManager
/// places every IGUIBase on its own depth.
/// </summary>
public interface IGUIBase
{
    Transform transform
    {
        get;
    }
}
