/*
 * Describes one candidate target for path seeking, either a unit or a position with a radius
 * wrapped in a TargetUnit, together with the path found to it. PathFinder fills the path through
 * SetPathPositions, and HasPath, LastNodePath and GetTotalPathDistance read it back. GetNode
 * caches the nearest graph node on first use. Copy and Duplicate create a new TargetUnit but share
 * the path list.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

public class SeekUnityInfo
{
    public TargetUnit m_pTargetUnit;
    /// <summary>
    /// Negative means unset; IsNull relies on it.
    /// </summary>
    public float fDistance = -1.0f;
    /// <summary>
    /// Looked up once by GetNode and kept, so it does not follow a target that moves later.
    /// </summary>
    GraphNode pNode;
    public List<Vector3> m_pPathPositions;

    public SeekUnityInfo()
    {
    }

    public SeekUnityInfo(BaseUnity pUnit)
    {
      this.SetTargetUnit(pUnit);
    }

    public SeekUnityInfo(Vector3 pPosition, float fRadius)
    {
      this.SetTargetPosition(pPosition, fRadius);
    }

    public SeekUnityInfo(TargetUnit pTarget)
    {
      this.m_pTargetUnit = pTarget;
    }

    /// <summary>
    /// Only Copy changes this from -1, so GetTotalPathDistance normally sums the path again on each
    /// call.
    /// </summary>
    private float m_fPathTotalDistance = -1.0f;

    public GraphNode GetNode()
    {
      if(pNode == null)
      {
        pNode = AstarPath.active.GetNearest(this.GetPosition(), NNConstraint.Default).node;
      }
      return pNode;
    }

    public BaseUnity GetUnity()
    {
        if (m_pTargetUnit != null)
        {
          return m_pTargetUnit.GetTarget();
        }

        return null;
    }

    public string name
    {
      get
      {
          // A unit target shows the unit's name; otherwise the target's coordinates are shown.
          return (this.GetUnity() == null) ? "pos(" + this.GetPosition().x + ", " + this.GetPosition().y + ", " + this.GetPosition().z + ")" : this.GetUnity().name;
      }
    }

    public TargetUnit GetTarget()
    {
        return this.m_pTargetUnit;
    }

    public Vector3 GetPosition()
    {
        return this.GetTarget().Position;
    }

    public List<Vector3> Path
    {
        get
        {
            return m_pPathPositions;
        }
    }

    public Vector3 LastNodePath
    {
        get
        {
            // Returns the zero vector when there is no path. An empty non-null path counts as
            // having none.
            return this.HasPath() ? this.m_pPathPositions[this.m_pPathPositions.Count - 1] : Vector3.zero;
        }
    }

    public float GetTotalPathDistance()
    {
        if (m_fPathTotalDistance > 0.0f)
        {
            return m_fPathTotalDistance;
        }
        if (this.Path != null && this.Path.Count > 0)
        {
            float fTotal = 0.0f;
            for (int i = 0; i < this.Path.Count - 1; i++)
            {
                // Lengths are summed on XZ: a path (0,5,0), (3,0,4) gives 5, and a one-point path
                // gives 0.
                fTotal += IAHelper.Distance2D(this.Path[i], this.Path[i + 1]);
            }

            return fTotal;
        }
        else
        {
            return 0.0f;
        }
    }

    public void SetPathPositions(List<Vector3> pPathPositions)
    {
        this.m_pPathPositions = pPathPositions;
    }

    public void SetTargetUnit(BaseUnity pUnit)
    {
        this.m_pTargetUnit = new TargetUnit();
        this.m_pTargetUnit.SetTarget(pUnit);
    }

    public void SetTargetPosition(Vector3 pPos, float fRadius)
    {
        this.m_pTargetUnit = new TargetUnit();
        this.m_pTargetUnit.SetPosition(pPos, fRadius);
    }

    public bool HasPath()
    {
      // Only a non-null list with at least one position counts as a path.
      return this.m_pPathPositions != null && this.m_pPathPositions.Count > 0;
    }

    public bool IsUnit()
    {
        return this.GetUnity() != null;
    }

    public bool IsNull()
    {
        // True only when there is no unit and fDistance is negative, so a target without a unit
        // counts as empty until fDistance is set to zero or more.
        return this.GetUnity() == null && this.fDistance < 0.0f;
    }

    public bool IsSame(SeekUnityInfo pSeekUnity)
    {
        return this.GetTarget().IsSame(pSeekUnity.GetTarget());
    }

    public void Copy(SeekUnityInfo pNew)
    {
        if (pNew == null)
        {
            return;
        }

        this.m_pTargetUnit = new TargetUnit();
        this.m_pTargetUnit.Copy(pNew.m_pTargetUnit);
        this.fDistance = pNew.fDistance;
        this.pNode = pNew.pNode;
        // The path list is shared by reference: edits to its contents show in both objects, while
        // SetPathPositions on either replaces only that object's list.
        this.m_pPathPositions = pNew.m_pPathPositions;
        this.m_fPathTotalDistance = pNew.m_fPathTotalDistance;
    }

    public SeekUnityInfo Duplicate()
    {
        SeekUnityInfo pInfo = new SeekUnityInfo();
        pInfo.Copy(this);
        return pInfo;
    }
}
