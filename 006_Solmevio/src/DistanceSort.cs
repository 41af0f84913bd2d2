/*
 * Orders units by distance to a reference point, taken from a transform set directly or from the
 * unit passed to SetUnity; differences within the tolerance count as equal. The static factories
 * bind a new sorter to either source.
 */
using UnityEngine;

public class DistanceSort : BaseUnitySorter
{
    protected Transform m_tTransformRef;
    protected Vector3 m_vPos;
    protected float m_fTolerance;

    public DistanceSort() { }

    public static DistanceSort GetDistanceSorter(BaseUnity pUnit)
    {
        DistanceSort sorter = new DistanceSort();
        sorter.SetUnity(pUnit);
        return sorter;
    }

    public static DistanceSort GetDistanceSorter(Transform tRef)
    {
        DistanceSort sorter = new DistanceSort();
        sorter.SetTransformReference(tRef);
        return sorter;
    }

    public override int Compare(BaseUnity unit1, BaseUnity unit2)
    {
        int? returnValue = CompareNull(unit1, unit2);

        if (returnValue == null)
        {
            returnValue = CompareDistance(unit1, unit2, m_fTolerance);

            if (IsInverseOrder())
                returnValue *= -1;
        }


        return (int)returnValue;
    }

    public override void Update()
    {
        base.Update();
    }

    public override void SetUnity(BaseUnity pUnit)
    {
        base.SetUnity(pUnit);
        if(pUnit != null)
        {
            m_tTransformRef = pUnit.GetTransform();
        }
    }

    public void SetTolerance(float fTolerance)
    {
        m_fTolerance = fTolerance;
    }

    public void SetTransformReference(Transform tRef)
    {
        m_tTransformRef = tRef;
    }

    /// <summary>
    /// Distances within fTolerance compare as 0: with tolerance 2, distances 10 and 11.5 tie, while
    /// 10 and 13 return -1, so nearer units sort first.
    /// </summary>
    protected int CompareDistance(BaseUnity unit1, BaseUnity unit2, float fTolerance = 0f)
    {
        Vector3 vPosition = GetTowerPosition();
        float distance1 = Vector3.Distance(vPosition, unit1.GetTransform().position);
        float distance2 = Vector3.Distance(vPosition, unit2.GetTransform().position);

        float absDistance = Mathf.Abs(distance1 - distance2);

        if (absDistance > fTolerance)
        {
            return distance1.CompareTo(distance2);
        }

        return 0;
    }

    /// <summary>
    /// Refreshes the cached position whenever a transform is set; without one, the last cached
    /// position is used, or the zero vector if none was ever read.
    /// </summary>
    protected Vector3 GetTowerPosition()
    {
        if (m_tTransformRef != null)
        {
            m_vPos = m_tTransformRef.position;
        }
        return m_vPos;
    }
}
