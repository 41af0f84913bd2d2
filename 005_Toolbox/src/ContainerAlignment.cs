using System;
using UnityEngine;

[Serializable]
public class ContainerAlignment
{
    /// <summary>
    /// One enum serves both axes. Left, Center and Right are the horizontal values, and Lower,
    /// Center and Upper the vertical ones.
    /// </summary>
    public enum Alignment_Type
    {
        Left,
        Center,
        Right,
        Lower,
        Upper
    }
    public bool enabled;	//enables/disables the axis alignment
    public bool fakeAlign;	// forces a container to align action even tho there is enough space to fit everything without alignment
    /// <summary>
    /// Inverses the alignment.
    /// </summary>
    public bool inverse;
	/// <summary>
	/// The type of alignment.
	/// </summary>
	public ContainerAlignment.Alignment_Type alignment;
	/// <summary>
	/// Vertical or horizontal spacing between items.
	/// </summary>
	public float spacing;
	/// <summary>
	/// Shift the alignment by a certain amount.
	/// </summary>
	public float offset;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContainerAlignment"/> class.
    /// </summary>
    /// <param name="alignment">Alignment.</param>
    public ContainerAlignment(ContainerAlignment.Alignment_Type alignment)
    {
        this.enabled = false;
        this.alignment = alignment;
        this.spacing = 0;
        this.offset = 0;
    }
}
