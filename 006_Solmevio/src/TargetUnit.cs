/*
 * Describes what a unit aims at: either another unit, or a point with a radius, depending on which
 * of SetTarget or SetPosition ran last. Queries such as IsSame and IsInside follow that mode.
 * Position and name prefer the stored unit whenever one is set.
 */
using UnityEngine;

public class TargetUnit
{
	// public
	public BaseUnity m_pTarget;
	public Vector3 m_pPosition = Vector3.zero;
	public float m_fPositionRadius = -1;
	private bool m_bUsePosition = false;

	public Vector3 Position
	{
		get
		{
			if ( m_pTarget != null )
			{
				return m_pTarget.GetPosition();
			}
			return m_pPosition;
		}
	}

	public void SetTarget(BaseUnity pUnit)
	{
		m_pTarget = pUnit;
		m_bUsePosition = false;
	}

	public void SetPosition(Vector3 pPosition, float fRadius)
	{
		m_pPosition = pPosition;
		m_fPositionRadius = fRadius;
		m_bUsePosition = true;
	}

	public BaseUnity GetTarget()
	{
		return m_pTarget;
	}

	public bool IsNull()
	{
		// A position target still holding the field defaults (zero point, radius -1) also counts
		// as null, e.g. after SetPosition(Vector3.zero, -1).
		if ( ( IsByPosition() == false ) && ( m_pTarget == null ) )
			return true;

		bool bIsNull = ( m_pTarget == null && m_pPosition == Vector3.zero && m_fPositionRadius == -1 );
		return bIsNull;
	}

	public bool IsSame(BaseUnity pUnit)
	{
		if ( m_bUsePosition == false )
		{
			return m_pTarget == pUnit;
		}
		else
		{
			if ( pUnit != null )
				return IsInside( pUnit.GetTransform().position );
			else
				return false;
		}
	}

	public bool IsSame(TargetUnit pUnit)
	{
		if ( m_bUsePosition == false )
			return IsSame( pUnit.m_pTarget );
		else
			return IsInside( pUnit.m_pPosition );
	}

	public bool IsInside(Vector3 pVec)
	{
		if ( m_bUsePosition == false )
			return false;

		// The comparison is strict less-than, so a point exactly on the radius counts as outside.
		return IAHelper.Distance2D( m_pPosition, pVec ) < m_fPositionRadius;
	}

	public bool IsByPosition()
	{
		return m_bUsePosition;
	}

	public float GetRadius()
	{
		if ( IsByPosition()  )
			return m_fPositionRadius;

		// Falls back to 1 when there is no unit to measure; for a unit, half its collider radius
		// is used.
		if ( m_pTarget == null )
			return 1;

		return m_pTarget.GetColliderRadius() / 2.0f;
	}

	public string name
	{
        get
        {
		    return ( GetTarget() == null ) ? "pos(" + Position.x + ", " + Position.y + ", " + Position.z + ")" : GetTarget().name;
        }
	}

	public void Copy(TargetUnit pTarget)
	{
		m_pTarget = pTarget.m_pTarget;
		m_pPosition = pTarget.m_pPosition;
		m_fPositionRadius = pTarget.m_fPositionRadius;
		// Copies the private mode flag too, so the copy answers IsSame and IsInside the same way
		// as the source.
		m_bUsePosition = pTarget.m_bUsePosition;
	}
}
