using UnityEngine;

/// <summary>
/// An element UIContainer can line up: it gives its size and how it aligns on each axis.
/// </summary>
public interface IContainerItem
{
    GameObject gameObject
    {
        get;
    }

    /// <summary>
    /// Size of the bounding box in local units, before the transform's scale.
    /// </summary>
    Vector3 GetSize();

    /// <summary>
    /// Alignment on an axis: 0 horizontal (Left, Center, Right), 1 vertical (Lower, Center, Upper).
    /// </summary>
    ContainerAlignment.Alignment_Type GetAlignment( int axis );
}
