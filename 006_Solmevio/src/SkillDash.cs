using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Dash skill: moves the hero in a straight line toward a pathfinding node, damaging each enemy
/// once on the way while the hero is invincible and its capsule collider is shrunk to a trigger.
/// </summary>
public class SkillDash : ConsumableSkill
{

    private const string ACTIVATION_SOUND = "charger-hero-activatedash";
    private const string ONHIT_SOUND = "charger-hero-dashonhit";

    //bonus extent applied to the limit max and min calculated through the active terrain script
    protected const float MAP_BONUS_EXTENT = 25;

    private EncodedFloat m_fSkillDashSpeed;
    public float m_minReachDistance = 1.0f;

    private bool m_isEnable;

    private Vector3 m_activationPositon;

    private Vector3 m_dashTargetPosition;

    private List<BaseUnity> m_hittedUnits;

    private SpawnPool m_onHitEffectPool;
    private SpawnPool m_targetPositionHUDPool;
    private SpawnPool m_dashTrailPool;
    private ParticlePoolObject m_dashTrailParticle;

    private Vector3? m_vMapLimitMax;
    private Vector3? m_vMapLimitMin;
	
	protected float m_vInitialColliderSize;

    public List<Collider> m_pCollidersIn = new List<Collider>();

    #region implemented abstract members of BaseSkill

    public override void Initialize(BaseUnity pOwner )
    {
        base.Initialize( pOwner );

		// Terrain is scanned before anything reads the map limits, which are cached on first use
		// by GetLimitMax and GetLimitMin.
		BuildingsTileManager.GetInstance().ScanTerrain( false );
        //initialize the FX pool
        if (!m_createdFXPool)
        {
            CreateFXPools();

            //preload sounds
            LoadSounds(new string[] { ACTIVATION_SOUND });
            LoadSounds(new string[] { ONHIT_SOUND });
        }

        // Activation mode: the dash runs only when Use is called, either by the player or by
        // OnCheckDefenderSkill.
        this.SetUseMode(SkillUseMode.Activation);

        //initialize the trigger, its like an "area of effect"
        InitializeTrigger();

        //this list will hold all hitted units
        m_hittedUnits = new List<BaseUnity>();

        // The skill starts idle; Update checks for arrival only after OnDash has set this flag.
        m_isEnable = false;
    }

    /// <summary>
    /// Gets the type of the skill.
    /// </summary>
    /// <returns>The skill type.</returns>
    public override SkillType GetSkillType()
    {
        return SkillType.DASH;
    }

    /// <summary>
    /// Create a auto-despawnable "fx pool" to prevent instantiation of the same effects
    /// </summary>
    public override void CreateFXPools()
    {
        base.CreateFXPools();

        GameObject oParticlePrefab;
        oParticlePrefab = ResourceDefs.GetParticlesPrefab("Hero04/FX_DashOnHit");
        m_onHitEffectPool = SpawnPool.Create(oParticlePrefab, "FX_DashOnHitPool", true, 3, 0);

        oParticlePrefab = ResourceDefs.GetParticlesPrefab("Hero04/FX_Hero04_DashTrail");
        m_dashTrailPool = SpawnPool.Create(oParticlePrefab, "FX_Hero04_DashTrailPool", true, 3, 0);

        AttachInParent(m_dashTrailPool.gameObject);
        AttachInParent(m_onHitEffectPool.gameObject);
    }

    /// <summary>
    /// Loads bonus attributes into the skill
    /// </summary>
    /// <param name="pType">P type.</param>
    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);
        if (m_pData != null)
        {
            // Attribute bonus 01 is read as the dash speed and passed to the hero in OnDash.
            m_fSkillDashSpeed = (EncodedFloat)m_pData.Value.GetAttributeBonus01();
        }
    }


    /// <summary>
    /// Initialize the collider trigger.
    /// </summary>
    private void InitializeTrigger()
    {
        SphereCollider sphereCollider = GetGameObject().GetComponent<SphereCollider>();

        if (sphereCollider != null)
        {

			// The trigger radius scales with the skill duration, so a duration of 2 gives a radius
			// of 10. This runs only if the object already has a SphereCollider.
			sphereCollider.radius = m_fSkillDuration*5;
            sphereCollider.isTrigger = true;
        }
    }

    /// <summary>
    /// Execute the collectible item power
    /// </summary>
    public override bool Use()
    {
        base.Use();

        // The cooldown restarts as soon as the skill is used, before the dash moves the hero.
        this.ResetCooldown ();

        this.PlayOnUseSound();

        //activate the dash
        OnDash();

		return true;
    }

    /// <summary>
    /// Updates the collectible item.
    /// </summary>
    protected override void Update()
    {
        base.Update();


        //when enabled, check if the active character have reached the target position
        if (m_isEnable)
        {
            // Arrival is decided by distance only. If the hero can never get within
            // m_minReachDistance of the target, OnFinishDash is never called and the hero stays
            // invincible and dashing.
            float distanceBetweenTargetDestination = Vector3.Distance(GetTransform().position, m_dashTargetPosition);

            //check if the hero have reached the power destination
            if (distanceBetweenTargetDestination <=  m_minReachDistance)
            {
                OnFinishDash();
            }
        }
    }

    /// <summary>
    /// Raises the trigger enter event.
    /// </summary>
    /// <param name="other">the 'thing' which we are hitting</param>
    public void OnTriggerEnter(Collider pOther)
    {
        // Colliders are recorded even while idle, so the units already touching the hero when the
        // dash starts can be hit at once in OnDash.
        if (m_isEnable)
        {
            DoDammage(pOther);
        }

		m_pCollidersIn.Add (pOther);
    }

    /// <summary>
    /// Returns true only when the hit killed the unit, which lets OnDash drop it from the tracked
    /// list. Units of the same team, units without a BaseUnity and indestructible buildings are
    /// skipped.
    /// </summary>
    public bool DoDammage(Collider pOther)
    {
        BaseUnity pUnity = pOther.GetComponent<BaseUnity>();

        //checks if the thing we hit is the opposite 'team' skillPower
        if (pUnity != null && pUnity.GetUnityTeam() != GetHero().GetUnityTeam())
        {
            // Indestructible buildings return before OnHitTarget, so they get no damage, no effect
            // and no sound.
            if (pUnity is IIndestructibleBuilding)
            {
                return false;
            }

            OnHitTarget(pUnity);

            if (pUnity.IsDead())
            {
                return true;
            }
        }
        return false;
    }

    public void OnTriggerExit(Collider pOther)
    {
        m_pCollidersIn.Remove(pOther);
    }

    /// <summary>
    /// When we hit the collectible item trigger
    /// </summary>
    /// <param name="pEnemy">Hitted enemy.</param>
    private void OnHitTarget(BaseUnity pEnemy)
    {
        // Each unit takes damage at most once per dash. The list is cleared in OnFinishDash.
        if (!m_hittedUnits.Contains(pEnemy))
        {
            float fDamage = m_fSkillDamage ;
			fDamage *= GetOwnerDamageFactor();
			// Damage is passed as a negative value. The flags make it true, infinite-range dash
			// damage.
			GetHero().ApplyDamage( pEnemy,-fDamage,GetOwnerTransform().position, DamageType.DASH | DamageType.TRUE | DamageType.INFINITE_RANGE, ATTACK_TYPE.SKILL_ATTACK );

            //show hit effect
            GetOnHitEffectPool().Spawn<ParticlePoolObject>(GetOwnerTransform().position, Quaternion.identity);

            //play sound
            PlaySound(ONHIT_SOUND);

            //include the hitted target in the list
            m_hittedUnits.Add(pEnemy);

            // The camera shakes only for the player's own hero, not for AI-controlled ones.
            if( GetOwner().IsPlayersUnit() )
            {
                GetHero().GetCurrentCamera().Shake(0.03f);
            }
        }
    }

    /// <summary>
    /// Activate the collectible item dash
    /// </summary>
    private void OnDash()
    {
        //play sound
        PlaySound(ACTIVATION_SOUND);

        // The target has to be computed first, because the trail is aimed at it and the hero is
        // sent to it further down.
        CalculateDashTargetPosition();

        //spawn the trail effect
        Vector3 particlePosition = GetTransform().position + GetOwnerTransform().forward * 7;
        // The trail spawns 7 units ahead of the hero and 5 units up, and its aim point is raised
        // to the same height so it points level.
        particlePosition.y = particlePosition.y + 5; //update height

        Vector3 targetPosition = m_dashTargetPosition;
        targetPosition.y = particlePosition.y;

        SpawnPool effectPool = GetDashTrailPool();
        if (effectPool != null)
        {
            m_dashTrailParticle = effectPool.Spawn<ParticlePoolObject>(particlePosition, null, GetTransform());

            if (m_dashTrailParticle)
            {
                m_dashTrailParticle.transform.LookAt(targetPosition);
            }
        }

        //enable the power update
        m_isEnable = true;

        //set the activation position as the current hero position
        m_activationPositon = GetTransform().position;

        //set the hero as invencible
        GetHero().SetIsInvencible(true);
			
		// The current radius is saved so OnFinishDash can restore it. A radius of 0 switches the
		// collider to a trigger, letting the hero pass through units.
		m_vInitialColliderSize = GetHeroColliderSize();
		
		SetHeroColliderSize(0);

        //set hero as dashing
        GetHero().SetIsDashing(true);

        //set hero target power
        GetHero().SetDashTargetPosition(m_dashTargetPosition, (float)m_fSkillDashSpeed);

        // The hero's own action drives the movement. This skill only watches for arrival in
        // Update.
        GetHero().GOTOAction();

        // Enemies already inside the trigger fire no new OnTriggerEnter, so they are damaged here.
        // The loop runs backwards so RemoveAt does not skip any entries.
        if (m_pCollidersIn != null)
        {
            //Inverte, em caso de remoção da lista
            for (int a = m_pCollidersIn.Count - 1; a >= 0; a--)
            {
                if (m_pCollidersIn[a] != null && m_pCollidersIn[a].enabled )
                {
                    if (DoDammage(m_pCollidersIn[a]))
                    {
                        m_pCollidersIn.RemoveAt(a);
                    }
                }
            }

            // The list is emptied whatever the loop removed, so the dash starts from an empty set
            // of overlapping colliders.
            m_pCollidersIn.Clear();
        }
    }

    /// <summary>
    /// called when the active character reach the power target destination
    /// </summary>
    private void OnFinishDash()
    {
        // The flag is cleared first so that Update and OnTriggerEnter stop acting on the dash that
        // has just ended.
        m_isEnable = false;
        m_hittedUnits.Clear();

        //despawn trail
        if (m_dashTrailParticle != null)
        {
            m_dashTrailParticle.Despawn(false);
        }

        GetHero().ExecuteOnFinishDashDelegate();

        //remove the hero invencibility
        GetHero().SetIsInvencible(false);
		
		// The radius saved in OnDash is restored, and a positive value turns the collider back
		// into a solid one.
		SetHeroColliderSize(m_vInitialColliderSize);

        // remove dash flag so the hero can exit it's dashing state on next update
        GetHero().SetIsDashing(false);
        // The dashing flag must be cleared before the action ends, because the hero checks it to
        // leave the dashing state.
        GetHero().FinishCurrentAction();        
    }

    /// <summary>
    /// Calculate the dash target position.
    /// </summary>
    private void CalculateDashTargetPosition()
    {
        // If the hero has a target, the dash heads toward it. Otherwise it goes straight along the
        // hero's facing direction.
        Vector3? heroTargetPosition = GetHero().GetTargetPosition();

        Vector3 directionVector = GetHero().GetTransform().forward;

        if (heroTargetPosition != null)
        {
            directionVector = ( heroTargetPosition.Value - GetHero().GetTransform().position);
			directionVector = RenrenorMath.Normalize( directionVector );
        }

        // The dash always covers the skill range, even when the hero's target is closer than that.
        m_dashTargetPosition = GetTransform().position +  directionVector * m_fSkillRange;

        m_dashTargetPosition.y = 0;

		Pathfinding.GraphNode node = AstarPath.active.GetNearest(m_dashTargetPosition,Pathfinding.NNConstraint.Default).node;       
        
        // If the nearest node is not at ground height, a second lookup is made 2 units further
        // along the dash direction.
        if (node.position.y != 0)
        {
            node = AstarPath.active.GetNearest(m_dashTargetPosition + (directionVector * 2),Pathfinding.NNConstraint.Default).node;
        }

        // The final target is the chosen node's position flattened to y = 0, so the distance check
        // in Update compares against a ground-level point.
        m_dashTargetPosition = node.GetPosition();
        m_dashTargetPosition.y = 0;
    }
  
    /// <summary>
    /// Gets the pool of the active effects
    /// </summary>
    /// <returns>The on hit effect pool.</returns>
    private SpawnPool GetOnHitEffectPool()
    {
        if (m_onHitEffectPool == null)
        {
            m_onHitEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_DashOnHitPool");
        }

        return m_onHitEffectPool;
    }

    private SpawnPool GetTargetPositionHUDPool()
    {
        if (m_targetPositionHUDPool == null)
        {
            m_targetPositionHUDPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_DashArrowPool");
        }

        return m_targetPositionHUDPool;
    }

    private SpawnPool GetDashTrailPool()
    {
        if (m_dashTrailPool == null)
        {
            m_dashTrailPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Hero04_DashTrailPool");
        }

        return m_dashTrailPool;
    }


    #endregion

	#region limit-bounds

	protected Vector3 GetLimitMax()
	{
        if (m_vMapLimitMax == null)
        {
            Vector3 limitMax = BuildingsTileManager.GetInstance().GetLimitPositionMax();
            // The limit is widened by 25 on x and z only, and the value is computed once and
            // cached.
            limitMax.x = limitMax.x + MAP_BONUS_EXTENT;
            limitMax.z = limitMax.z + MAP_BONUS_EXTENT;

            m_vMapLimitMax = limitMax;
        }

        return (Vector3)m_vMapLimitMax;
    }

	protected Vector3 GetLimitMin()
	{
        if (m_vMapLimitMin == null)
        {
            Vector3 limitMin = BuildingsTileManager.GetInstance().GetLimitPositionMin();
            limitMin.x = limitMin.x + (-MAP_BONUS_EXTENT);
            limitMin.z = limitMin.z + (-MAP_BONUS_EXTENT);

            m_vMapLimitMin = limitMin;
        }

        return (Vector3)m_vMapLimitMin;
    }

	#endregion
	
	#region HERO_COMPONENT
	
	protected float GetHeroColliderSize(){
		if( GetHero().GetCollider() is CapsuleCollider ){
			CapsuleCollider collider = (CapsuleCollider)GetHero().GetCollider();
			return collider.radius;
		}
		// Colliders that are not capsules report 0 and are never resized.
		return 0;
	}
	
	protected void SetHeroColliderSize( float fSize ){
		
		if( GetHero().GetCollider() is CapsuleCollider ){
			CapsuleCollider collider = (CapsuleCollider)GetHero().GetCollider();
			
			collider.radius = fSize;
			
			if( fSize <= 0 )
				collider.isTrigger = true;
			else
				collider.isTrigger = false;
		}
	}

    #endregion

	#region IA Integration

	protected override void OnCheckDefenderSkill()
	{
		base.OnCheckDefenderSkill();

        // This assumes the owner is a BaseEnemy. The dash fires once the target is within the
        // skill range.
        if (((BaseEnemy)GetOwner()).GetTarget() != null)
		{
			float distanceToTarget = Vector3.Distance(((BaseEnemy)GetOwner()).GetTarget().GetTransform().position, GetTransform().position );
			if( distanceToTarget <= m_fSkillRange ){

				Use();
			}
		}
	}

	#endregion

    
}
