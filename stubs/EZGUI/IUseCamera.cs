// Stand-in for the EZ GUI asset (Above & Beyond Software): IUseCamera, the interface of the
// sprites and texts sized by the camera they are seen through (SpriteRoot implements it).
using UnityEngine;

/// <summary>
/// A GUI element whose size depends on the camera it is seen through (pixel-perfect sprites and
/// texts).
/// </summary>
public interface IUseCamera
{
    Camera RenderCamera
    {
        get;
        set;
    }

    /// <summary>
    /// Measures again after the element or its camera moved.
    /// </summary>
    void UpdateCamera();
}
