using UnityEngine;

/// <summary>
/// Base for components in editor reference scans. Both hooks do nothing unless overridden, and the
/// explicit interface members forward to Unity's gameObject and name.
/// </summary>
public abstract class AutoReferenceMonoBehaviour : MonoBehaviour, IAutoReference
{
    //Virtual methods

    #region IAutoReference Members

    /// <summary>
    /// Called at the beginning of referencing scan.
    /// </summary>
    /// <param name="bInverse">If TRUE: Scan for an association of source object (i.e. : on ourself) and linked objects (i.e. : in child).</param>
    public virtual void EditorOnScanStart(bool bInverse)
    {
    }

    /// <summary>
    /// Called for every child in referencing scan.
    /// </summary>
    /// <param name="bInverse">If TRUE: Scan for an association of source object (i.e. : on ourself) and linked objects (i.e. : in child).</param>
    public virtual void EditorOnScan(bool bInverse)
    {
    }

    GameObject IAutoReference.gameObject
    {
        get
        {
            return this.gameObject;
        }
    }

    string IAutoReference.name
    {
        get
        {
            return this.name;
        }
    }
#endregion
}
