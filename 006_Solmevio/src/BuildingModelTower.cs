/*
 * Controls a tower's gun and cannons. It aims the gun at a target or eases it back to its start
 * pose, plays a recoil motion when firing, and keeps an adjustable default rotation. OnSpawn reads
 * the gun's start pose from the pool prefab, and both GunLookAt and AnimateGunShooting depend on
 * that pose.
 */
using UnityEngine;

public class BuildingModelTower : BuildingModel 
{
	[SerializeField]
	[HideInInspector]
	protected Transform[] m_vCannons;

	[HideInInspector]
	[SerializeField]
	protected Transform m_tGun;
	protected Vector3 m_vGunStartPos;
	protected Quaternion m_qGunStartRotation;

	protected Quaternion? m_qDefaultRotation;

	protected float? m_fRotationSpeed;

	public override void OnSpawn()
	{
		base.OnSpawn();

		// Reading the prefab instead of this instance gives the unmodified pose, even when a
		// reused pooled instance left its gun turned or moved.
		GameObject pPrefab = PoolOwner.GetPrefab();
		if (pPrefab != null)
		{
			BuildingModelTower pModelTower = pPrefab.GetComponent<BuildingModelTower>();
            if (pModelTower != null && pModelTower.HasGun())
            {
				m_vGunStartPos = pModelTower.GetGun().localPosition;
				m_qGunStartRotation = pModelTower.GetGun().localRotation;
			}
		}
	}

	public Transform[] GetCannons()
	{
		return m_vCannons;
	}

	public int GetCannonsCount()
	{
		if (m_vCannons != null)
		{
			return m_vCannons.Length;
		}
		return 0;
	}

	public bool HasCannon()
	{
		if (GetCannonsCount() > 0)
		{
			return true;
		}
		return false;
	}

	public bool HasGun()
	{
		if (m_tGun != null)
		{
			return true;
		}
		return false;
	}

	public Transform GetGun()
	{
		return m_tGun;
	}

	public void GunLookAt(Transform tTarget)
	{
		if (!HasGun())
		{
			return;
		}

		Transform tGun = GetGun();

		Quaternion qGunRotation = m_qGunStartRotation;

		if (tTarget != null)
		{
			Vector3 vDir = tTarget.position;
			Quaternion q = Quaternion.LookRotation(vDir - tGun.position);

			// The look rotation is combined with the gun's start rotation. A factor of 10 ×
			// deltaTime closes about a sixth of the remaining angle per frame at 60 fps.
			qGunRotation = Quaternion.Slerp(tGun.rotation, q * qGunRotation, 10f * Time.deltaTime);
		}
		else
		{
			// Without a target it turns back to the start rotation at a capped number of degrees
			// per second, scaled by the time scale. The local start rotation is taken through the parent.
			qGunRotation = Quaternion.RotateTowards(tGun.rotation, tGun.parent != null ? tGun.parent.rotation * qGunRotation : qGunRotation, GetRotationSpeed() * GetTimeScale() * Time.deltaTime);
	}

		tGun.rotation = qGunRotation;
	}

	public virtual void AnimateGunShooting()
	{	
		if (!HasGun())
		{
			return;
		}

		Vector3 vPos1 = m_vGunStartPos;
		Vector3 vPos2 = vPos1;

		Vector3 vGunStart = GetGun().up;

		// The gun's world up axis, doubled, is added to its start local position. The move lasts
		// 0.2 divided by the time scale, so 0.1 at time scale 2, and then ping-pongs back once.
		vGunStart *= 2f;

		vPos2 += vGunStart;

		float fSpeed = 0.2f;

		fSpeed /= GetTimeScale();

		AnimatePosition anim = AnimatePosition.Do(GetGun().gameObject, 
			EZAnimation.ANIM_MODE.FromTo, vPos1, vPos2,
			EZAnimation.linear, fSpeed, 0f, null, null); 
		anim.pingPong = true;
		anim.pingPongAmount = 1;
	}
	
	public Quaternion GetDefaultRotation()
	{
		if (m_qDefaultRotation != null)
		{			
			return m_qDefaultRotation.Value;
		}

		return GetStartRotation();
	}

	public void AddDefaultRotation(Vector3 vRotation)
	{
		Vector3 vDefaultRotation = GetDefaultRotation().eulerAngles;
		// Offsets add as Euler angles, so a default of (0, 90, 0) plus (0, 45, 0) becomes (0, 135,
		// 0).
		Vector3 vNewRotation = vDefaultRotation + vRotation;
		m_qDefaultRotation = Quaternion.Euler(vNewRotation);
	}

	public float GetRotationSpeed()
	{
		// The speed is picked once per instance and cached: 300 in fights, otherwise one random
		// value from the server definitions.
		if(m_fRotationSpeed == null)
		{
		if(GameModeChanger.IsFighting())
		{
				m_fRotationSpeed = 300f;
		}
		else
		{
			m_fRotationSpeed = WebServiceHandler.GetInstance().m_ServerDefs.GetRandomTowerRotationSpeed();
		}
		}
		return m_fRotationSpeed.Value;
	}
}
