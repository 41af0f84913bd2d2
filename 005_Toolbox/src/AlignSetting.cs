using System;

/// <summary>
/// Defaults are Left on x, Lower on y and Center on z. Each ContainerAlignment starts disabled.
/// </summary>
[Serializable]
public class AlignSetting
{
    /// <summary>
    /// The horizontal alignment of the items in the container.
    /// </summary>
    public ContainerAlignment alignX = new ContainerAlignment(ContainerAlignment.Alignment_Type.Left);	//the HORIZONTAL ALIGNMENT
    /// <summary>
    /// The vertical alignment of the items in the container.
    /// </summary>
    public ContainerAlignment alignY = new ContainerAlignment(ContainerAlignment.Alignment_Type.Lower);	//the VERTICAL ALIGNMENT
    /// <summary>
    /// The depth towards the camera alignment of the items in the container.
    /// </summary>
    public ContainerAlignment alignZ = new ContainerAlignment(ContainerAlignment.Alignment_Type.Center);	//the depth DEPTH ALIGNMENT - EXPERIMENTAL

    /// <summary>
    /// Gets the ContainerAlignment of the selected axis.
    /// </summary>
    public ContainerAlignment this[int axis]
    {
        // Axis 0 is x, 1 is y and 2 is z. Any other value falls back to alignX instead of
        // throwing.
        get
        {
            switch (axis)
            {
                case 0:
                    return this.alignX;

                case 1:
                    return this.alignY;

                case 2:
                    return this.alignZ;

                default:
                    return this.alignX;
            }
        }
    }
}
