/*
 * Base MonoBehaviour for combat units. It stores stats loaded from UnitData, applies signed damage
 * and healing to a health value, tracks attack effects and trap holds, assigns team physics
 * layers, and drives floating damage text and health bars. LoadAttributes sets base values, and
 * RecalculateAtrributes turns them into current values by folding every attack effect into one
 * merged effect; adding or removing an effect reruns it. A hit flows from the attacker's
 * ApplyDamage into the target's TakeDamage, which scales by armor, updates health, shows text and
 * the health bar, and may call Kill. The die, attack and animation-complete callbacks are one-shot
 * and are cleared once they fire. Initialize resets per-life state, clearing effects before it
 * recalculates stats.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BaseUnity : BaseMonoBehaviour, IWeaponTrail, IHealthBarInfo
{
    public int m_UnityWeight = 1;

    protected HealthBarView m_pSetHealthBarView;
    
    /// <summary>
    /// When true, Kill clears the dynamic grid obstacle, even when the unit was already dead before
    /// the call.
    /// </summary>
    public bool m_clearPathOnDeath = true;
    protected bool m_bIgnoreAnalytics = false;

	public const string FX_CRITICAL = "";

    public const int MAX_ATTACKING_AMOUNT = 3;

    /// <summary>
    /// Static, so one counter is shared by every BaseUnity instance; nothing in this class changes
    /// it.
    /// </summary>
    public static int DURING_BATTLE_SPAWN_COUNTER;

    [Header("BaseUnity")]
    public GameObject[] m_RenderList;

    [SerializeField]
    protected GameObject[] m_gambCustomParticle;

    protected SkinnedMeshRenderer m_pMeshRender;

    public GameObject m_Cube;

    [SerializeField]
    protected AnimationTrailControl m_pAnimationTrailControl = null;

    public bool m_KillWhenHasNoLife = false;

    public bool m_DestroyOnKill = false;

    public Transform m_unityModel;

    public AttackRange m_pAttackRangeTrigger;

    public UnityType m_UnityType;
    /// <summary>
    /// Read by IsDead and IsAttacking; the base SetState is empty, so this class itself never
    /// writes the state.
    /// </summary>
    public UnityState m_pCurrentUnityState;

    public DamageType m_damageType;

    public delegate void OnUnityDie(BaseUnity unity);

    public OnUnityDie m_pOnUnityDieCallBack = null;

    public delegate void OnAttackDelegate();

    public OnAttackDelegate m_pOnAttackCallback = null;

    public bool m_bUseLevelIdle = false;

    protected string m_sUnityName;
    protected string m_sCurrentAnimationName;

    /// <summary>
    /// Stored as EncodedInt and converted with explicit casts in SetLevel and GetLevel; it holds -1
    /// until SetLevel runs.
    /// </summary>
    public EncodedInt m_iUnityLevel = (EncodedInt)(-1);

    [SerializeField]
    protected TeamType m_eUnityTeam;

    /// <summary>
    /// Bitmask of enemy physics layers, built by SetCurrentTeam as the five team layers minus this
    /// unit's own layer.
    /// </summary>
    protected int m_iEnemiesLayer;

    protected int m_iUnityMaxLevel;

    protected float m_fUnityCurrentXP;

    protected float m_fUnityLevelUpXP;

    protected float m_fVisionRange;

    /// <summary>
    /// Health has two tracks: m_fCurrentHealth is reset to m_fCurrentMaxHealth on every
    /// recalculation, while damage, healing, GetHealth and the health bar work on m_fHealth.
    /// </summary>
    protected float m_fCurrentHealth = 100.0f;

    /// <summary>
    /// Base maximum before effects; RecalculateAtrributes derives m_fCurrentMaxHealth from it by
    /// subtracting the merged effect's health change.
    /// </summary>
    protected float m_fMaxHealth = 100.0f;

    protected float m_fCurrentMaxHealth = 100.0f;

    public float m_DefaultMovementSpeed = 1.0f;

    public float m_fDefaultAttackSpeed = 1.0f;

    public float m_fModelScale = 1.0f;

    public float m_fMovementSpeed = 46.0f;
    public float m_fCurrentMovementSpeed = 15.0f;

    protected float m_fAttackSpeed = 1.0f;

    [SerializeField]
    private float m_fCurrentAttackSpeed = 1.0f;

    [SerializeField]
    protected float m_fAttackDamage = 35.0f;

    /// <summary>
    /// Rebuilt by each RecalculateAtrributes call and read by GetDamageFactor; null until the first
    /// recalculation.
    /// </summary>
    protected AttackEffect m_pMergedAttackEffect = null;

    public bool m_IsRanged = false;

    public bool m_IsFlying = false;

    [SerializeField]
    protected float m_fHealth;

    protected float m_fHealthByLevel = 0;

    public float m_fCurrentMoveAnimationSpeed;

    public float m_fMovementSpeedFactor;

    [SerializeField]
    protected float m_fAttackRange = 10;

    /// <summary>
    /// Range used by IsInAttackRange; GetEnemiesAround uses the base m_fAttackRange through
    /// GetAttackRange instead.
    /// </summary>
    private float m_fCurrentAttackRange = 0;

    /// <summary>
    /// Base armor, copied into m_fCurrentArmor by LoadAttributes and by each recalculation;
    /// TakeDamage reads the current value as a percentage.
    /// </summary>
    protected float m_fArmor;
    private float m_fCurrentArmor;

    protected float m_fCurrentAttackDamage = 0f;

    protected float m_fEvasionChance = 0f;

    [HideInInspector]
    public VISION_TYPE m_eVisionType = VISION_TYPE.Default;

    protected bool m_bUseVisionRangeTrigger = true;

    public List<AttackEffect> m_pAttackEffects = null;

    /// <summary>
    /// Trap holds are kept apart from attack effects and do not feed RecalculateAtrributes;
    /// Initialize empties the list.
    /// </summary>
    protected readonly List<TrapHoldEffect> m_lTrapEffects = new List<TrapHoldEffect>();
    private int m_iCurrentSize;

    protected float m_fAttributeBonus01 = 0.0f;
    protected float m_fAttributeBonus02 = 0.0f;
    protected float m_fAttributeBonus03 = 0.0f;
    protected float m_fAttributeBonus04 = 0.0f;
    protected float m_fAttributeBonus05 = 0.0f;
    protected UnitData m_AttributeData;
    protected string m_currentRunAnimation = "Run";

    public Transform m_BulletPosition;
    public Transform m_SootPosition;
    public Transform m_FootPosition;

    public delegate void OnStateChanged(UnityState pState);

    public OnStateChanged m_pOnChangedStateCallBack;

    public delegate void OnCompleteAnimationDelegate();

    public OnCompleteAnimationDelegate m_pOnCompleteAnimationCallback;

    public delegate void OnReceiveStunDelegate( bool bIsStunned, float pTime );

	public OnReceiveStunDelegate m_pOnReceiveStunCallback;
	
	[SerializeField]
	private bool m_bIsInvisible = false;

    public bool m_bIsAlive = false;

    public bool m_RemoveColliderWhenKill = true;

    protected bool m_bCanUseSpecial = false;

    public bool m_IsInvencible = false;

    protected bool m_bIsStunned = false;

    public RenrenorDynamicGridObstacle m_DynamicGridObstacle;

    protected Animation m_pAnimation = null;

    /// <summary>
    /// When false, ApplyDamage skips the target entirely and reports zero damage.
    /// </summary>
    private bool m_bCauseDamage = true;
    /// <summary>
    /// Static: SetShowHitDamage called on any one unit turns floating damage text on or off for all
    /// units.
    /// </summary>
    private static bool m_bShowHitDamage = true;

    public GameObject m_TeamColor; // DEBUG ONLY

    protected Bounds m_pModelBounds;

    public Collider m_pCollider;
    protected float m_fColliderRadius = 0.0f;
    protected float m_fColliderRadiusY = 0.0f;

    [SerializeField]
    protected Collider m_pSelectionCollider = null;

    /// <summary>
    /// Set on every TakeDamage call while alive, before armor scaling or death handling.
    /// </summary>
    protected BaseUnity m_pLastDamageCauser;

    /// <summary>
    /// Null until the first health bar update during a replay, then caches the server setting for
    /// this unit's later updates.
    /// </summary>
    protected bool? m_bShowsReplayHealthbar;

    [HideInInspector]
    public int m_iDuringBattleId = -1;

    /// <summary>
    /// The collider is cached before base.Start runs; then the render list is shown instead of the
    /// cube and the weapon trail is bound to the model's Animation.
    /// </summary>
    public override void Start()
    {
        m_pCollider = collider;
        
        base.Start();

        SetToCube(false);
        
        InitAnimationTrail();
    }

    public override void Initialize()
    {
        base.Initialize();

        this.IgnoreAnalytics( false );
        
        // Die subscribers from an earlier life are dropped so they cannot fire on this life's
        // death.
        this.m_pOnUnityDieCallBack = null;

        this.m_bIsAlive = true;
        this.m_bIsStunned = false;

        this.m_fUnityCurrentXP = 0.0f;

        // Both multipliers hold their field default of 0 until here; since ApplyDamage multiplies
        // building damage by the building bonus, a unit that never ran Initialize would deal
        // nothing to buildings other than the main hall.
        m_bonusAgainstBuildings = 1.0f;
        m_bonusAgainstUnits = 1.0f;

        // Entries are nulled before the list is dropped; GetAttackEffectList creates a new empty
        // list on demand.
        if (m_pAttackEffects != null)
        {
            for (int nIndex = 0; nIndex < m_pAttackEffects.Count; nIndex++)
            {
                m_pAttackEffects[nIndex] = null;
            }

            m_pAttackEffects = null;
        }

        m_lTrapEffects.Clear();

        if (collider)
        {
            this.collider.enabled = true;
        }

        // Runs after the effect list is cleared, so the merged effect is built only from a fresh
        // AttackEffect and carries nothing from a previous life.
        this.RecalculateAtrributes();

        this.UpdateDebugTeamColor();

        // Found on the first Initialize and kept for later ones.
        if(m_DynamicGridObstacle == null)
        {
            m_DynamicGridObstacle = GetComponentInChildren<RenrenorDynamicGridObstacle>();
        }
    }

    public bool ShouldUseDynGridObstacle()
    {
        // True outside fighting mode; during a fight only barriers keep using their grid obstacle.
        return !(GameModeChanger.IsFighting()) || (GameModeChanger.IsFighting() && (GetUnityType() == UnityType.Barrier)); 
    }

    /// <summary>
    /// Copies base stats from UnitData into both base and current fields, then recalculates so
    /// active effects apply on top; armor is not read from pData, and the current armor comes from
    /// the existing m_fArmor.
    /// </summary>
    public virtual void LoadAttributes(UnitData pData)
    {
        m_fCurrentAttackDamage = m_fAttackDamage = pData.GetAttack();

        m_fCurrentArmor = m_fArmor;

        m_fCurrentAttackRange = m_fAttackRange = pData.GetRange();

        // All four health fields get the same value, so a freshly loaded unit starts at full
        // health.
        m_fCurrentHealth = m_fCurrentMaxHealth = m_fHealth = m_fMaxHealth = pData.GetHealth();
        m_fCurrentAttackSpeed = m_fAttackSpeed = pData.GetAttackSpeed();

        m_iCurrentSize = pData.GetSize();

        m_fCurrentMovementSpeed = m_fMovementSpeed = pData.GetSpeed();

        m_eVisionType = pData.GetVisionTypeEnum();

        m_fAttributeBonus01 = pData.GetAttributeBonus01();
        m_fAttributeBonus02 = pData.GetAttributeBonus02();
        m_fAttributeBonus03 = pData.GetAttributeBonus03();
        m_fAttributeBonus04 = pData.GetAttributeBonus04();
        m_fAttributeBonus05 = pData.GetAttributeBonus05();

        RecalculateAtrributes();
    }

    public virtual void LoadAttributesPerLevel(UnitData pData)
    {
    }

    /// <summary>
    /// The value lasts only until the next RecalculateAtrributes, which resets current armor to
    /// m_fArmor.
    /// </summary>
    public void SetArmor(float pArmor)
    {
        m_fCurrentArmor = pArmor;
    }

    /// <summary>
    /// Recalculates so current damage becomes the new base plus the merged effect's damage bonus.
    /// </summary>
    public virtual void SetAttackDamage( float fAttackDamage )
    {
        m_fAttackDamage = fAttackDamage;

        RecalculateAtrributes();
    }

    /// <summary>
    /// Only the base speed changes; m_fCurrentMovementSpeed keeps its old value until the next
    /// recalculation.
    /// </summary>
    public void SetMoveSpeed(float fMovementSpeed)
    {
        m_fMovementSpeed = fMovementSpeed;
    }

    public virtual void SetAttackRange(float fValue)
    {
        m_fAttackRange = m_fCurrentAttackRange = fValue;
    }

    /// <summary>
    /// Writes m_fHealth only. With the limit check the value is clamped between 0.01 and the
    /// current maximum, so a checked set can never reach zero: -20 becomes 0.01, and 150 against a
    /// maximum of 100 becomes 100.
    /// </summary>
    public virtual void SetHealth(float fNewHealth, bool bCheckHealthLimits = false )
    {
        if( bCheckHealthLimits == true )
        {
            fNewHealth = Mathf.Clamp(fNewHealth, 0.01f, GetCurrentMaxHealth());
        }

        this.m_fHealth = fNewHealth;
    }



    public virtual void SetState(UnityState pState)
    {
    }
    /// <summary>
    /// Subscribers are combined with +=, so adding the same delegate twice makes it fire twice.
    /// </summary>
    public void SetOnChangeStateDelegate(OnStateChanged pDelegate)
    {
        this.m_pOnChangedStateCallBack += pDelegate;
    }

    public void RemoveOnChangeStateDelegate(OnStateChanged pDelegate)
    {
        if (this.m_pOnChangedStateCallBack != null)
            this.m_pOnChangedStateCallBack -= pDelegate;
    }

    /// <summary>
    /// The base version only drops any pending completion callback, so a callback registered before
    /// SetAnimation is lost; register it with SetAnimationDelegate afterwards.
    /// </summary>
    public virtual void SetAnimation(string pName, bool bInvokeOnComplete = false, bool bSmooth = true, bool bRandomTime = false)
    {
        m_pOnCompleteAnimationCallback = null;
    }


    public void SetAnimationDelegate(OnCompleteAnimationDelegate callBack)
    {
        m_pOnCompleteAnimationCallback += callBack;
    }

    public void AddReceiveStunCallback(OnReceiveStunDelegate pCallback)
    {
        m_pOnReceiveStunCallback += pCallback;
    }

    public void RemoveReceiveStunCallback(OnReceiveStunDelegate pCallback)
    {
        m_pOnReceiveStunCallback -= pCallback;
    }

    /// <summary>
    /// Invokes all stun subscribers with the stun flag and time, then optionally drops them so they
    /// do not fire on a later stun.
    /// </summary>
    public void ExecuteOnReceiveStunCallback(bool bIsStunned, float pTime, bool bClearOnExecute = false)
    {
        if( m_pOnReceiveStunCallback != null )
        {
            m_pOnReceiveStunCallback(bIsStunned, pTime);
        }

        if( bClearOnExecute == true )
        {
            m_pOnReceiveStunCallback = null;
        }
    }

    
    /// <summary>
    /// One-shot: the chain is cleared after it runs, so each SetAnimationDelegate registration
    /// fires at most once.
    /// </summary>
    public virtual void OnCompleteAnimation()
    {
        if (m_pOnCompleteAnimationCallback != null)
            m_pOnCompleteAnimationCallback();

        m_pOnCompleteAnimationCallback = null;
    }

    protected virtual void ExecuteOnTakeDamageDelegate(HitDamageInfo pDamageInfo)
    {
    }

    /// <summary>
    /// Returns base damage only; effect bonuses held in the current damage from
    /// RecalculateAtrributes are not included.
    /// </summary>
    public float CalculateCurrentAttackDamage()
    {
        float fAttackDamage = this.m_fAttackDamage;
        
        return fAttackDamage;
    }

    public virtual void BasicAttack()
    {
    }

    public void SetDieDelegate(OnUnityDie callBack)
    {
        this.m_pOnUnityDieCallBack += callBack;
    }

    public void RemoveDieDelegate(OnUnityDie callBack)
    {
        this.m_pOnUnityDieCallBack -= callBack;
    }

    public void SetAttackDelegate(OnAttackDelegate callBack)
    {
        this.m_pOnAttackCallback += callBack;
    }

    public void RemoveOnAttackDelegate(OnAttackDelegate callBack)
    {
        this.m_pOnAttackCallback -= callBack;
    }

    /// <summary>
    /// Fires all attack subscribers once and then clears them.
    /// </summary>
    public void Execute0OnAttackDelegate()
    {
        if (this.m_pOnAttackCallback != null)
            this.m_pOnAttackCallback();

        this.m_pOnAttackCallback = null;
    }

    /// <summary>
    /// Treats fDamage as a signed change to m_fHealth: negative values hurt and positive ones heal.
    /// The value is scaled by armor as a percentage before it is applied, and the scaled value is
    /// returned.
    /// </summary>
    public virtual float TakeDamage(float fDamage, Vector3 pHitPoint, DamageType eDamageType, ATTACK_TYPE eAttackType, BaseUnity pDamageCauser)
    {
        // During replay playback this unit is not killed from here; the flag is switched off and
        // stays off until set again.
        if (ReplaySystem.Instance.IsPlaying)
            m_KillWhenHasNoLife = false;
        
        // Invincibility blocks only negative values; a positive value still goes through.
        if (this.IsInvencible() && fDamage < 0)
            return 0;

        if (this.IsAlive())
        {
            this.m_pLastDamageCauser = pDamageCauser;

            // Worked example: armor 20 and fDamage -50 give -50 * 80 / 100 = -40, so health 100
            // drops to 60.
            fDamage *= (100 - GetCurrentArmor()) / 100;
            // SetHealth runs without the limit check, so health can go below zero here.
            SetHealth(m_fHealth + fDamage);

            HitDamageInfo pInfo = new HitDamageInfo(fDamage, eDamageType, pDamageCauser);


            this.ShowHitDamage(pInfo);

            ExecuteOnTakeDamageDelegate(pInfo);

            this.UpdateHealthBarView();

            // Death needs both the flag and health at or below zero; when present, the causer is
            // told of the kill after Kill has run.
            if (m_KillWhenHasNoLife && m_fHealth <= 0)
            {
                if (pDamageCauser)
                {
                    Kill(pDamageCauser.GetTransform());
                    pDamageCauser.OnKillUnity(this);
                }
                else
                {
                    Kill(null);
                }
            }
            else if (this.GetHealth() > this.GetMaxHealth())
            {
                this.m_fHealth = this.GetMaxHealth();
            }
        }

        return fDamage;
    }

	//Pass NULL or SELF when healing with potions or sarcophagus
    public virtual void Heal(float pHeal, BaseUnity pHealer)
    {
        if (this.IsAlive())
        {
            // The shown number is the room left below the current maximum, but the full amount is
            // added and then clamped to the base maximum. Example: maximum 100, health 90 and heal
            // 25 show 10, and health goes to 115 before being clamped to 100.
            float healthDiff = Mathf.Min((this.GetCurrentMaxHealth() - this.GetHealth()), pHeal);

            this.ShowHitDamage(new HitDamageInfo(healthDiff, DamageType.NONE, pHealer));
            SetHealth(m_fHealth + pHeal);

            if (this.GetHealth() > this.GetMaxHealth())
            {
                this.m_fHealth = this.GetMaxHealth();
            }
        }
    }
    public virtual void OnKillUnity(BaseUnity pEnemy)
    {

    }

    /// <summary>
    /// Forwards the hit to the target with this unit as causer. Buildings other than the main hall
    /// get the building bonus multiplied in first, so a bonus of 1.5 turns -20 into -30. The
    /// returned value includes that bonus but not the target's armor, which TakeDamage applies.
    /// </summary>
    public virtual float ApplyDamage(BaseUnity pTarget, float fDamage, Vector3 pHitPoint, DamageType eDamageType, ATTACK_TYPE eAttackType)
    {
        if (pTarget == null)
        {
            return 0f;
        }

        if (this.m_bCauseDamage)
        {
            if (pTarget is BaseBuilding)
            {
                BaseBuilding pBuilding = (BaseBuilding)pTarget;

                if (!pBuilding.IsMainHall())
                {
                    fDamage *= GetBonusAgainstBuildings();
                }   
            }

            pTarget.TakeDamage(fDamage, pHitPoint, eDamageType, eAttackType, this);
        }
        else
        {
            // No damage.
            fDamage = 0;
        }

        return fDamage;
    }

    public void SetCauseDamage(bool bCauseDamage)
    {
        this.m_bCauseDamage = bCauseDamage;
    }

    public bool CausesDamage()
    {
        return this.m_bCauseDamage;
    }
    
    public void SetShowHitDamage(bool bShowHitDamage)
    {
        m_bShowHitDamage = bShowHitDamage;
    }

    public virtual void ShowHitDamage(HitDamageInfo info)
    {
        // Global switch shared by all units.
        if (!m_bShowHitDamage)
        {
            return;
        }

        if (info.m_eDamageType.Has(DamageType.INVISIBLE))
        {
            return;
        }

        // Evasion shows a fixed localized text in red and no number.
        if (info.m_eDamageType == DamageType.EVASION)
        {
            GameTextInfo.Spawn(GetTransform().position, Lokaki.GetText(1644), 0.5f, 2, 0.8f, Color.red, null);
            return;
        }

        float floatSpeed = 1f;
        float fontSize = 1f;
        string valuePrefix = string.Empty;
        string valueSufix = string.Empty;
        // The text shows a rounded integer; a value that rounds to 0, such as -0.4, shows nothing
        // at all.
        int truncatedDamage = Mathf.RoundToInt (info.m_fDamage); 
        
        // do make sense any float for texts, the text should the truncated damage value
        if (truncatedDamage == 0)
        {
            return;
        }

        Vector3 offSet = Vector3.zero;
        Color? color = null;

        // The first matching type picks the colour; VENON also shifts the text by its offset and
        // halves the font size.
        if (info.m_eDamageType.Has(DamageType.NORMAL))
        {
            color = Defs.DAMAGE_TYPE_COLOR_NORMAL;
        } 
        else if (info.m_eDamageType.Has(DamageType.MAGIC))
        {
            color = Defs.DAMAGE_TYPE_COLOR_MAGIC;
        }
        else if (info.m_eDamageType.Has(DamageType.ICE))
        {
            color = Defs.DAMAGE_TYPE_COLOR_ICE;
        }
        else if (info.m_eDamageType.Has(DamageType.VENON))
        {
            color = Defs.DAMAGE_TYPE_COLOR_VENON;
            offSet = Defs.DAMAGE_TYPE_OFFSET_VENON;
            fontSize *= 0.5f;
        }
        
        // if we're hurting allies, spawn in the oposite direction.
        if (this.IsSameTeam (TeamType.TEAM_1))
        {
            floatSpeed = -Defs.DAMAGE_FLOATING_TEXT_SPEED;
            valuePrefix = "-";
            offSet *= -1f;
        }
        else
        {
            floatSpeed = Defs.DAMAGE_FLOATING_TEXT_SPEED;
        }

        // if it's healing, use proper color
        if (truncatedDamage > 0)
        {
            floatSpeed *= -1f;
            if (!color.HasValue)
            {
                color = Defs.DAMAGE_TYPE_COLOR_HEALING;
            }
            valuePrefix = "+";
        }
        
        // Critical hits override any colour with blue, add an exclamation mark, float at half
        // speed with a doubled font, and spawn a pooled particle.
        if (info.m_eDamageType.Has (DamageType.CRITICAL))
        {
            valueSufix = "!";
            floatSpeed *= 0.5f;
            fontSize *= 2f;
            color = Color.blue;


            var pool = DorvenexPools.GetPoolParticle(string.Empty);
            if (pool != null)
            {
                Vector3 fPos = GetPosition();
                // Half of GetHeightAsVector3, which is collider height plus 1; with a 2-unit
                // collider the particle sits at y 1.5.
                fPos.y = GetHeightAsVector3().y * 0.5f;
                pool.Spawn<ParticlePoolObject>(fPos);
            }
        }

        if (!color.HasValue)
        {
            color = Defs.DAMAGE_TYPE_COLOR_DEFAULT;
        }

        // Example: a -12.6 NORMAL hit on a TEAM_2 unit rounds to -13 and reads 13; on a TEAM_1
        // unit it reads -13.
        string sDamage = valuePrefix + Mathf.Abs(truncatedDamage) + valueSufix;
        
        GameTextInfo pGTI = GameTextInfo.Spawn(GetTransform(), 
                                               sDamage,
                                               floatSpeed, 
                                               fontSize, 
                                               0.3f,
                                               color.Value, 
                                               offSet
                                               );
    }

    /// <summary>
    /// Creates a pooled health bar on demand and refreshes its auto-despawn timer on every call.
    /// During a replay it does nothing unless the cached server setting allows replay health bars.
    /// </summary>
    public void UpdateHealthBarView(bool bReset = false)
    {
        if( ReplaySystem.Instance.IsPlaying )
        {
            if( this.m_bShowsReplayHealthbar.HasValue == false )
            {
                this.m_bShowsReplayHealthbar = WebServiceHandler.ServerDefs.IsReplayEnabledHealthBar();
            }

            if( this.m_bShowsReplayHealthbar.Value == false )
            {
                return;
            }
        }

        // With bReset the current bar is despawned at once.
        if (bReset && this.GetHealthBarView() != null)
        {
            this.GetHealthBarView().Despawn(0f);
        }
        
        if (this.GetHealthBarView() == null)
        {
			// A collider is required because the bar's pre-offset comes from the collider height.
			if (this.GetCollider() != null)
			{
	            HealthBarView pView = DorvenexPools.SpawnHealthBar();

                if( pView != null )
                {
                    pView.SetTarget(this);
                    pView.SetPreOffset( GetHeightAsVector3() );
                    pView.SetOffset(new Vector3(0, 3, 0));
                }

	            this.SetHealthBarView(pView);
			}
			else
				Debug.LogWarning("Failed to create HealthBar becuz " + name + " does not have Collider yet!", this.gameObject);
        }

        if (this.GetHealthBarView() != null)
        {
            // Heroes get -1 and everything else a 3-second auto-despawn; TakeDamage calls this on
            // each hit, so the timer restarts with each hit.
            if( this is BaseHero )
            {
                GetHealthBarView().SetAutoDespawn( -1 );
            }
            else
            {
                GetHealthBarView().SetAutoDespawn( 3f );
            }
        }
    }

    /// <summary>
    /// Distance is measured in 2D through IAHelper.Distance2D; a point exactly at fRange counts as
    /// in range.
    /// </summary>
    public bool IsInRange(Vector3 pOrigin, Vector3 pTarget, float fRange)
    {
        float fDistance = IAHelper.Distance2D( pOrigin, pTarget );

        if (fDistance > fRange)
            return false;

        return true;
    }

    public bool IsInAttackRange(Vector3 pOrigin, Vector3 pTarget, float fTargetRadius = 0)
    {
        // A unit already attacking gets 10 extra units of reach, so a target drifting just past
        // the nominal range is not dropped. Example: range 10 and target radius 2 give a limit of
        // 22 while attacking and 12 otherwise.
        float fExtraRange = 0;

        if (IsAttacking())
        {
            fExtraRange = 10;
        }

        float fDistance = IAHelper.Distance2D(pOrigin, pTarget);

        float fCompRange = GetCurrentAttackRange() + fTargetRadius + fExtraRange;

        return fDistance <= fCompRange;
    }

    public bool IsInAttackRange(Vector3 pTarget, float fTargetRadius = 0)
    {
        return IsInAttackRange(GetPosition(), pTarget, fTargetRadius);
    }

    public bool IsInAttackRange(BaseUnity pUnity)
    {
        if (pUnity == null)
        {
            return false;
        }

        // The target's radius term is half of GetColliderRadius, which is the collider bounds
        // width along x.
        return IsInAttackRange(GetPosition(), pUnity.GetPosition(), pUnity.GetColliderRadius() / 2f);
    }

    public virtual bool IsFlying()
    {
        return this.m_IsFlying;
    }

    public virtual bool IsRanged()
    {
        return this.m_IsRanged;
    }
    
    public bool IsBuilding()
    {
        return (this.GetUnityType() == UnityType.Building)
    || (this.GetUnityType() == UnityType.Defender_Factory)
            || (this.GetUnityType() == UnityType.Tower)
            || (this.GetUnityType() == UnityType.Barrier)
            || (this.GetUnityType() == UnityType.Extractor)
            || (this.GetUnityType() == UnityType.Resources_Storage);
    }

    public bool IsMainHall()
    {
        // True only for a StoreBuilding whose own IsMainHall says so.
        if (this is StoreBuilding && ((StoreBuilding)this).IsMainHall())
            return true;

        return false;
    }

    /// <summary>
    /// Last rotation written to the model; a new rotation is assigned only when it differs from
    /// this one.
    /// </summary>
    private Quaternion m_pLastQuartenion = Quaternion.identity;
    /// <summary>
    /// Frame number of the last LookAtPoint call, which limits turning to once per frame.
    /// </summary>
    private int m_LastLookAt = 0;

    /// <summary>
    /// Lerp speed per second; at 60 frames per second, 15 * 1/60 moves the model a quarter of the
    /// way toward the target rotation each frame.
    /// </summary>
    private float m_SmoothLookAtFactor = 15.0f;

    public void LookAtPoint(Vector3 pPoint, bool bSmooth = true)
    {

        if (m_LastLookAt == Time.frameCount)
        {
            return;
        }

        m_LastLookAt = Time.frameCount;

        // The point is flattened to this unit's height, so the model only turns around the
        // vertical axis.
        pPoint.y = GetTransform().position.y;
        
        if (m_unityModel)
        {
            if (bSmooth == true)
            {
                Vector3 vDirection = pPoint - GetTransform().position;
                
                // A zero direction is skipped because LookRotation has no defined rotation for it.
                if (vDirection != Vector3.zero)
                {
                    Quaternion pRotation = Quaternion.Lerp(m_unityModel.rotation, Quaternion.LookRotation(vDirection), m_SmoothLookAtFactor * Time.deltaTime);
                    if (pRotation != m_pLastQuartenion)
                    {
                        m_pLastQuartenion = pRotation;
                        m_unityModel.rotation = m_pLastQuartenion;
                    }
                }
            }
            else
            {
                m_unityModel.LookAt(pPoint);
            }
        }
    }

    public virtual void CreateDeadBody(Transform pDamageCauser)
    {
    }
    
    public virtual void OnEnemyEnterInAttackRange(BaseUnity pEnemy)
    {
    }

    public virtual void OnEnemyStayInAttackRange(BaseUnity pEnemy)
    {
    }

    public virtual void OnEnemyExitFromAttackRange(BaseUnity pEnemy)
    {
    }

    public virtual void OnEnemyEnterInVisionRange(BaseUnity pEnemy)
    {
    }

    public void SetCanUseSpecial(bool bCanUse)
    {
        this.m_bCanUseSpecial = bCanUse;
    }

    public bool GetCanUseSpecial()
    {
        return this.m_bCanUseSpecial;
    }

    public virtual void OnEnemyExitFromVisionRange(BaseUnity pEnemy)
    {
    }

    public virtual BaseUnity GetTargetPriority(BaseUnity pCurrentTarget, BaseUnity pNewUnity)
    {
        return pCurrentTarget;
    }

    public virtual BaseUnity GetTarget()
    {
        return null;
    }

    public string GetCurrentRunAnimation()
    {
        if (m_currentRunAnimation == string.Empty)
        {
            m_currentRunAnimation = "Run";
        }

        return m_currentRunAnimation;
    }

    public void SetCurrentRunAnimation(string pName)
    {
        m_currentRunAnimation = pName;
    }

    /// <summary>
    /// Runs the death steps only the first time it is called on a living unit: mark dead, fire die
    /// callbacks, record the destruction for replay, disable the collider if requested, and fade
    /// the health bar out over 0.3 seconds.
    /// </summary>
    public virtual void Kill(Transform pDamageCauser)
    {
        if (this.IsAlive())
        {
            m_bIsAlive = false;
            OnDieCallback();

            ReplaySystem.Instance.ReplayRecorder.RecordAction( ReplayBattleActionType.UNIT_DESTROYED, ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime, new object[] { m_iDuringBattleId } );

            if (m_RemoveColliderWhenKill && GetCollider())
            {
                GetCollider().enabled = false;
            }

            if (GetHealthBarView() != null)
            {
                this.GetHealthBarView().Despawn(0.3f);
            }
        }

        // Sits outside the alive check, so repeated Kill calls still clear the grid obstacle.
        if (m_clearPathOnDeath)
        {
            ClearDynamicGridObstacle();
        }
    }
    
    public virtual void ClearDynamicGridObstacle()
    {
        if (m_DynamicGridObstacle)
        {
            m_DynamicGridObstacle.OnDestroy();
        }
    }

    public virtual void DestroyUnity()
    {
        Object.Destroy(base.gameObject);
    }

    /// <summary>
    /// Die subscribers fire once and are then dropped; Kill calls this right after clearing the
    /// alive flag.
    /// </summary>
    public virtual void OnDieCallback()
    {
        m_bIsAlive = false;

        if (m_pOnUnityDieCallBack != null)
        {
            m_pOnUnityDieCallBack(this);
        }

        m_pOnUnityDieCallBack = null;
    }

    public float GetVisionRange()
    {
        return this.m_fVisionRange;
    }

    public void SetVisionRange(float m_vrange)
    {
        // Negative ranges are clamped to zero.
        if (m_vrange < 0)
        {
            m_vrange = 0;
        }

        this.m_fVisionRange = m_vrange;
    }

    //	States -----------------------------------------------------------

    public void SetIsInvencible(bool pState)
    {
        this.m_IsInvencible = pState;
    }

    public bool IsInvencible()
    {
        return this.m_IsInvencible;
    }

    public void SetAttackSpeed(float pSpeed)
    {
        // Sets base and current speed together; the next recalculation recomputes the current
        // speed from the base minus effects.
        this.m_fAttackSpeed = this.m_fCurrentAttackSpeed = pSpeed;
    }

    public int GetSize()
    {
        return this.m_iCurrentSize;
    }

    public float GetCurrentHealth()
    {
        return this.m_fCurrentHealth;
    }

    public float GetCurrentMaxHealth()
    {
        return this.m_fCurrentMaxHealth;
    }

    public float GetCurrentAttackSpeed()
    {
        return this.m_fCurrentAttackSpeed;
    }

    public float GetCurrentMoveSpeed()
    {
        return this.m_fCurrentMovementSpeed;
    }

    public float GetCurrentAttackDamage()
    {
        return m_fCurrentAttackDamage;
    }

    public float GetCurrentAttackRange()
    {
        return this.m_fCurrentAttackRange;
    }

    public float GetCurrentArmor()
    {
        return this.m_fCurrentArmor;
    }

    /// <summary>
    /// Returns current attack damage divided by the damage without the effect bonus. It falls back
    /// to 1 when there is no merged effect, no damage bonus, or nothing to divide by. Example: base
    /// 40 with a +10 bonus gives current 50 and 10 / 40 + 1 = 1.25.
    /// </summary>
    public float GetDamageFactor()
    {
        float fFactor = new float();

        fFactor = 1f;

        AttackEffect pEffect = GetMergedAttackEffect();

        if (pEffect != null && !Mathf.Approximately(pEffect.m_AffectDamage, 0f))
        {
            float fTotalDefaultDamage = GetCurrentAttackDamage() - pEffect.m_AffectDamage;

            if (!Mathf.Approximately(fTotalDefaultDamage, 0f))
            {
                fFactor = pEffect.m_AffectDamage / fTotalDefaultDamage;
                fFactor++;
            }
        }

        return fFactor;
    }

    public float GetAttributeBonus01()
    {
        return this.m_fAttributeBonus01;
    }

    public float GetAttributeBonus02()
    {
        return this.m_fAttributeBonus02;
    }

    public float GetAttributeBonus03()
    {
        return this.m_fAttributeBonus03;
    }

    public float GetAttributeBonus04()
    {
        return this.m_fAttributeBonus04;
    }

    public float GetAttributeBonus05()
    {
        return this.m_fAttributeBonus05;
    }

    public float GetHealthPercentage()
    {
        // Clamped to 0..1 against the base maximum, so effects that change the current maximum do
        // not move it.
        return (Mathf.Clamp01(GetHealth() / GetMaxHealth()));
    }

    public float GetHealth()
    {
        return this.m_fHealth;
    }

    public float GetMaxHealth()
    {
        return this.m_fMaxHealth;
    }

    public float GetAttackSpeed()
    {
        return this.m_fAttackSpeed;
    }

    public float GetMoveSpeed()
    {
        return m_fMovementSpeed;
    }

    public float GetAttackDamage()
    {
        return m_fAttackDamage;
    }

    public virtual float GetAttackRange()
    {
        return m_fAttackRange;
    }

    public float GetArmor()
    {
        return m_fCurrentArmor;
    }

    /// <summary>
    /// With bHeal all four health fields get the value, refilling the unit; without it only the
    /// base maximum changes, and the current maximum waits for the next recalculation.
    /// </summary>
    public void SetMaxHealth(float fValue, bool bHeal = false)
    {
        if (bHeal == true)
        {
            m_fCurrentHealth = this.m_fCurrentMaxHealth = this.m_fHealth = this.m_fMaxHealth = fValue;
        }
        else
        {
            this.m_fMaxHealth = fValue;
        }
    }

	public bool IsDead()
	{
	    // A unit counts as dead while in its dying state, even if m_bIsAlive is still true.
	    return this.GetCurrentUnityState () == UnityState.DYING || !this.IsAlive ();
	}

	public virtual bool IsAttacking()
	{
        return this.GetCurrentUnityState() == UnityState.ATTACKING;
	}

    /// <summary>
    /// Caches the model's Animation on first use; SetUnityModel clears the cache so that a new
    /// model is read again.
    /// </summary>
    public override Animation GetAnimation()
    {
        if (m_pAnimation == null && m_unityModel != null)
        {
            m_pAnimation = this.m_unityModel.animation;
        }

        return m_pAnimation;
    }

    public Transform GetBulletPosition()
    {
	    if (m_BulletPosition)
        {
            return m_BulletPosition;
        }
        
        return GetTransform();
    }

    public virtual Vector3 GetFeetPosition()
    {
        // When no foot transform is set, the unit's own transform is stored in the field and used
        // from then on.
        if (m_FootPosition == null)
        {
            m_FootPosition = GetTransform();
        }

        return m_FootPosition.position;
    }

    /// <summary>
    /// Keeps x and z and sets y to zero.
    /// </summary>
    public virtual Vector3 GetPositionGround()
    {
        Vector3 fPos = GetPosition();
        fPos.y = 0f;
        return fPos;
    }

    public TeamType GetUnityTeam()
    {
        return this.m_eUnityTeam;
    }

    public string GetCurrentAnimationName()
    {
        return this.m_sCurrentAnimationName;
    }

    public void SetCurrentAnimationName(string sAnimName)
    {
        this.m_sCurrentAnimationName = sAnimName;
    }

    public UnityState GetCurrentUnityState()
    {
        return this.m_pCurrentUnityState;
    }

    public bool IsInvisible()
    {
        return this.m_bIsInvisible;
    }

    public void IsInvisible(bool bState)
    {
        this.m_bIsInvisible = bState;
    }

    public List<AttackEffect> GetAttackEffectList()
    {
        // Created lazily; Initialize drops the list back to null.
        if (m_pAttackEffects == null)
        {
            m_pAttackEffects = new List<AttackEffect>();
        }

        return m_pAttackEffects;
    }

    public UnityType GetUnityType()
    {
        return m_UnityType;
    }

    public virtual bool IsAlive()
    {
        return this.m_bIsAlive;
    }
    
    public virtual string GetUnityTypeName()
    {
        return GetUnityType().ToString();
    }

    /// <summary>
    /// Searches all child colliders, inactive ones included, and keeps the first on either
    /// selection layer; no search runs once a selection collider is set, and the context menu lets
    /// it run from the editor.
    /// </summary>
    [ContextMenu("Scan Model")]
    public virtual void ScanModel()
    {
        if (m_pSelectionCollider == null)
        {
            Collider[] aCollider = gameObject.GetComponentsInChildren<Collider>(true);

            int iLayerSelectionCollider = LayerMask.NameToLayer("SelectionCollider");
            int iLayerSelectionColliderDefender = LayerMask.NameToLayer("SelectionColliderDefender");

            for (int i = 0; i < aCollider.Length; i++)
            {
                Collider pChildCollider = aCollider[i];

                if (pChildCollider != null)
                {
                    int iColliderLayer = pChildCollider.gameObject.layer;

                    if (iColliderLayer == iLayerSelectionCollider || iColliderLayer == iLayerSelectionColliderDefender)
                    {
                        m_pSelectionCollider = pChildCollider;
                        break;
                    }
                }
            }
        }
    }

    public Collider GetSelectionCollider()
    {
        return this.m_pSelectionCollider;
    }

    public bool IsSameTeam(TeamType eTeam)
	{
	    return this.m_eUnityTeam == eTeam;
	}

    /// <summary>
    /// Sets the team, moves the GameObject onto that team's layer and rebuilds the enemy mask.
    /// </summary>
    public virtual void SetCurrentTeam(TeamType eTeam)
    {
        m_eUnityTeam = eTeam;

		// Starts from the bits of all five team layers.
		m_iEnemiesLayer = 1 << LayerMask.NameToLayer("Team1");
		m_iEnemiesLayer += 1 << (LayerMask.NameToLayer("Team2") & 0x1F);
		m_iEnemiesLayer += 1 << (LayerMask.NameToLayer("Team3") & 0x1F);
		m_iEnemiesLayer += 1 << (LayerMask.NameToLayer("Team4") & 0x1F);
		m_iEnemiesLayer += 1 << (LayerMask.NameToLayer("TeamNeutral") & 0x1F);

        // Only the five single team values have a case; any other value, such as one combined by
        // AddAlly, leaves the layer unchanged.
        switch (m_eUnityTeam)
        {
            case TeamType.TEAM_1:
                this.gameObject.layer = LayerMask.NameToLayer("Team1");
                break;
            case TeamType.TEAM_2:
                this.gameObject.layer = LayerMask.NameToLayer("Team2"); 
                break;
            case TeamType.TEAM_3:
                this.gameObject.layer = LayerMask.NameToLayer("Team3");
                break;
            case TeamType.TEAM_4:
                this.gameObject.layer = LayerMask.NameToLayer("Team4");
                break;
			case TeamType.NONE:
			   this.gameObject.layer = LayerMask.NameToLayer("TeamNeutral");
			   break;
        }

		// Removes this unit's own layer bit. Example: on TEAM_1 the mask keeps Team2, Team3, Team4
		// and TeamNeutral.
		m_iEnemiesLayer -=1 << ( this.gameObject.layer & 0x1F);
	}

	public void AddAlly(TeamType eTeam)
	{
		// Combines teams in one value. IsSameTeam compares with ==, so a combined value matches
		// only that exact combination, and the layer and enemy mask are not rebuilt here.
		this.m_eUnityTeam = this.m_eUnityTeam.Add( eTeam );
	}

	public void RemoveAlly(TeamType eTeam)
	{
		this.m_eUnityTeam = this.m_eUnityTeam.Remove( eTeam );
	}

    public int GetEnemyLayer()
    {
        return this.m_iEnemiesLayer;
    }

	/// <summary>
	/// Default sees everything, even a null unit, and None sees nothing; the filtered types need a
	/// non-null unit and give false for any type not listed.
	/// </summary>
	public virtual bool CanSee(BaseUnity pOther)
	{
		bool bCanSee = false;

		if (m_eVisionType == VISION_TYPE.None)
		{
			bCanSee = false;
		}
		else if (m_eVisionType == VISION_TYPE.Default)
		{
			bCanSee = true;
		}
		else
		{
		    if (pOther != null)
		    {
                if (m_eVisionType == VISION_TYPE.GroundOnly)
                {
                    bCanSee = !(pOther.IsFlying());
                }
                else if (m_eVisionType == VISION_TYPE.AirOnly)
                {
                    bCanSee = pOther.IsFlying();
                }
                else if (m_eVisionType == VISION_TYPE.HeroOnly)
                {
                    if (pOther is BaseHero)
                    {
                        bCanSee = true;
                    }
                    else
                    {
                        bCanSee = false;
                    }
                }
                else
                {
                    bCanSee = false;
                }
		    }
		    else
		    {
		        bCanSee = false;
		    }
		} 

        return bCanSee;
	}

    public bool HasAnimation()
    { 
        return (m_unityModel != null && GetAnimation() != null);
    }

    public virtual void SetUnityRender(bool bActive)
    {
        // GetUnityMesh fills m_pMeshRender first; the mesh and all custom particle objects are
        // switched together.
        SkinnedMeshRenderer pMeshRender = GetUnityMesh();

		if (m_pMeshRender)
		{
			m_pMeshRender.enabled = bActive;
		}

		if( m_gambCustomParticle != null )
		{
			for( int i = 0; i < m_gambCustomParticle.Length; i++ )
			{
				if (m_gambCustomParticle[i] != null)
                { 
					m_gambCustomParticle[i].SetActive( bActive );
                }
			}
		}
	}

    public bool IsUnityRenderVisible()
    {
        // False when no skinned mesh is found.
        SkinnedMeshRenderer pMeshRender = this.GetUnityMesh();
        bool bRenderIsVisible = false;

        if (pMeshRender != null)
        {
            bRenderIsVisible = pMeshRender.enabled;
        }

        return bRenderIsVisible;
    }

    public virtual SkinnedMeshRenderer GetUnityMesh()
    {
        if (m_pMeshRender == null)
        {
            m_pMeshRender = this.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
        }

        return m_pMeshRender;
    }

    /// <summary>
    /// Removes at most one existing effect with the same damage type whose owner has the same unit
    /// type, then adds the new one. Example: a second slow from the same unit type replaces the
    /// first, while one from another unit type stacks. Effects without an owner are never replaced,
    /// and a still-null list skips the check.
    /// </summary>
    public void AddAttackEffect(AttackEffect pEffect)
    {
        if (m_pAttackEffects != null && pEffect != null)
        {
            for (int i = 0; i < m_pAttackEffects.Count; i++)
            {
                if (pEffect.GetOwner() != null && m_pAttackEffects[i].GetOwner() != null)
                {                    
                    if (m_pAttackEffects[i].m_eDamageType == pEffect.m_eDamageType && m_pAttackEffects[i].GetOwner().m_UnityType == pEffect.GetOwner().m_UnityType)
                    {
                        this.GetAttackEffectList().Remove(m_pAttackEffects[i]);
                        break;
                    }
                }
            }
        }

        // Stats are recomputed before subclasses are notified, so OnBuffAdded sees the new values.
        this.GetAttackEffectList().Add(pEffect);

        RecalculateAtrributes();

        OnBuffAdded(pEffect);
    }

    protected virtual void OnBuffAdded(AttackEffect pEffect)
    {
    }

    protected virtual void OnBuffRemoved(AttackEffect pEffect)
    {
    }

    public void RemoveAttackEffect(AttackEffect pEffect)
    {
        // Same order as adding: remove, recompute, then notify.
        this.GetAttackEffectList().Remove(pEffect);

        RecalculateAtrributes();

        OnBuffRemoved(pEffect);
    }

    public bool HasAttackEffect(AttackEffect pEffect)
    {
        if (m_pAttackEffects == null)
        {
            return false;
        }

        // Matches on damage type only, not on the instance or its owner.
        for (int i = 0; i < m_pAttackEffects.Count; i++)
        {
            if (m_pAttackEffects[i].m_eDamageType == pEffect.m_eDamageType)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasAttackEffect(DamageType eType)
    {
        if (m_pAttackEffects == null)
        {
            return false;
        }

        for (int i = 0; i < m_pAttackEffects.Count; i++)
        {
            if (m_pAttackEffects[i].m_eDamageType == eType)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasAttackEffect<T>() where T : AttackEffect
    {
        if (m_pAttackEffects == null)
        {
            return false;
        }
        
        for (int i = 0; i < m_pAttackEffects.Count; i++)
        {
            if (m_pAttackEffects[i] is T)
            {
                return true;
            }
        }

        return false;
    }

    protected AttackEffect MergeEffects()
    {
        // Starts from a new AttackEffect on each call and merges every active effect into it, so
        // the result reflects only the current list.
        AttackEffect pMergedEffect = new AttackEffect(null, DamageType.NORMAL, false, null);

        if (m_pAttackEffects != null)
        {
            for (int i = 0; i < m_pAttackEffects.Count; i++)
            {
                pMergedEffect.MergeEffect(m_pAttackEffects[i]);
            }
        }

        return pMergedEffect;
    }

    /// <summary>
    /// Derives each current stat from its base and the merged effect: damage adds the effect's
    /// damage, while attack speed, movement speed and maximum health subtract theirs. Example: base
    /// speed 46 and an effect value of 10 give 36. Current armor is reset to base, and current
    /// health is set to the new current maximum.
    /// </summary>
    public virtual void RecalculateAtrributes()
    {
        AttackEffect pMergedEffect = MergeEffects();

        m_pMergedAttackEffect = pMergedEffect;

        this.m_fCurrentArmor = this.m_fArmor;

        this.m_fCurrentAttackDamage = GetAttackDamage() + pMergedEffect.m_AffectDamage;
        this.m_fCurrentAttackSpeed = this.m_fAttackSpeed - pMergedEffect.m_AffectAttackSpeed;
        this.m_fCurrentMovementSpeed = this.m_fMovementSpeed - pMergedEffect.m_AffectMoveSpeed;

        this.m_fCurrentMaxHealth = this.m_fMaxHealth - pMergedEffect.m_AffectHealth;
        this.m_fCurrentHealth = this.m_fCurrentMaxHealth;

        // Subclass hook that runs after all current values are updated.
        OnUnityAttrUpdated();
    }


    public AttackEffect GetMergedAttackEffect()
    {
        return this.m_pMergedAttackEffect;
    }

    public bool HasEvasion()
    {
        bool bHasEvasion = false;

        if (this.GetEvasionChance() > 0)
        {
            bHasEvasion = true;
        }

        return bHasEvasion;
    }

    /// <summary>
    /// Rolls the shared Evasion random scope and evades when the roll is below the evasion chance.
    /// Example: chance 0.25 and roll 0.1 evade, showing evasion text and firing the OnEnemyEvade
    /// trigger. If the scope is missing the roll stays 0, so any positive chance evades.
    /// </summary>
    public bool TryEvade()
    {
        bool bEvaded = false;
        RenrenorRandom pRandom = PRNGOrganizer.Instance.GetRNGScope("Evasion");
        float fChance = 0;

        if (pRandom != null)
        {
            fChance = (float)pRandom.NextDouble();
        }

        if (fChance < this.GetEvasionChance())
        {
            bEvaded = true;
            ShowHitDamage(new HitDamageInfo(0f, DamageType.EVASION, this));
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnEnemyEvade, this);
        }

        return bEvaded;
    }

    public float GetEvasionChance()
    {
        return this.m_fEvasionChance;
    }

    public void SetEvasion(float fEvasionChance)
    {
        this.m_fEvasionChance = fEvasionChance;
    }

    public virtual void OnUnityAttrUpdated()
    {
    }

    public virtual bool CanAttackUnity(BaseUnity pUnity)
    {
        // pUnity must not be null; both units must be alive and hold different team values.
        if (this.IsDead() || pUnity.IsDead() || this.IsSameTeam(pUnity.GetUnityTeam()))
        {
            return false;
        }
        return true;
    }

    public virtual void Respawn()
    {
    }

    protected virtual void SetUnityModel(Transform tModel)
    {
        this.m_unityModel = tModel;
        this.m_pAnimation = null;
    }

    public virtual void SetLevel(int iLevel)
    {
        m_iUnityLevel = (EncodedInt)iLevel;
    }

    public int GetLevel()
    {
        return (int)m_iUnityLevel;
    }

    public BaseUnity[] GetEnemiesAtArea(float fRadius, Vector3? vPosition = null, BaseUnitySorter pSorter = null, bool bUseVisionType = false)
    {
        // Defaults to this unit's position, then queries enemies of the Enemy unit type,
        // optionally drops those this unit cannot see, and sorts with the sorter after refreshing
        // it.
        if (vPosition == null)
        {
            vPosition = GetTransform().position;
        }

        List<BaseUnity> pList = IAHelper.GetEnemiesAroundWithList(vPosition.Value, fRadius, GetUnityTeam(), UnityType.Enemy);
        if (bUseVisionType == true)
        {
            // Walks backwards so RemoveAt does not shift unvisited entries; null entries are kept.
            for (int nIndex = pList.Count - 1; nIndex >= 0; nIndex--)
            {
                BaseUnity pUnit = pList[nIndex];
                if (pUnit != null)
                {
                    if (CanSee(pUnit) == false)
                    {
                        pList.RemoveAt(nIndex);
                    }
                }
            }
        }

        if (pSorter != null)
        {
            pSorter.Update();
            
            pList.Sort(pSorter);
        }

        return pList.ToArray();
    }

    public void PlayAudio(string sAudioName, bool bAudioFollow = false, float fDelay = 0f)
    {
        // With bAudioFollow the sound tracks the transform; otherwise it plays at the current
        // position.
        if (bAudioFollow == true)
        {
            VelsaniaAudioList.GetInstance().Play(sAudioName, fDelay, GetTransform());
        }
        else
        {
            VelsaniaAudioList.GetInstance().Play(sAudioName, fDelay, GetTransform().position);
        }
    }

    public void UpdateDebugTeamColor()
    {
        // Debug colouring that runs only while the team colour object is active.
        if (m_TeamColor != null && m_TeamColor.activeSelf == true)
        {
            switch (GetUnityTeam())
            {
                case TeamType.TEAM_1: m_TeamColor.renderer.material.color = Color.green; break;
                case TeamType.TEAM_2: m_TeamColor.renderer.material.color = Color.blue; break;
                case TeamType.TEAM_3: m_TeamColor.renderer.material.color = Color.red; break;
                case TeamType.TEAM_4: m_TeamColor.renderer.material.color = Color.yellow; break;
                default: m_TeamColor.renderer.material.color = Color.grey; break;
            }
        }
    }

    /// <summary>
    /// Set once bounds come from a renderer; the fallback box does not set it, so the lookup
    /// repeats on later calls.
    /// </summary>
    private bool m_bBoundsSetted = false;
    
    public Bounds GetModelBounds(bool bNew = false)
    {
        // Uses only the first MeshRenderer found, then the first SkinnedMeshRenderer, then a 1x1x1
        // box at the origin; bNew forces a new lookup.
        if (m_bBoundsSetted && !bNew)
        {
            return m_pModelBounds;
        }

        MeshRenderer[] pMeshes = GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer pMesh in pMeshes)
        {
            m_bBoundsSetted = true;

            m_pModelBounds = pMesh.bounds;
            return m_pModelBounds;
        }

        SkinnedMeshRenderer[] pSkinnedMeshes = GetComponentsInChildren<SkinnedMeshRenderer>();

        foreach (SkinnedMeshRenderer pMesh in pSkinnedMeshes)
        {
            m_bBoundsSetted = true;

            m_pModelBounds = pMesh.bounds;
            return m_pModelBounds;
        }

        m_pModelBounds = new Bounds(Vector3.zero, new Vector3(1, 1, 1));
        
        return m_pModelBounds;
    }

    /// <summary>
    /// Both multipliers stay 0 until Initialize sets them to 1.
    /// </summary>
    private float m_bonusAgainstBuildings = 0f;
    private float m_bonusAgainstUnits = 0f;

    public void SetBonusAgainstBuildings(float pBonus)
    {
        m_bonusAgainstBuildings = pBonus;
    }

    public float GetBonusAgainstBuildings()
    {
        // Negative values are clamped to zero on read, and the clamped value is stored.
        if (m_bonusAgainstBuildings < 0f)
        {
            m_bonusAgainstBuildings = 0f;
        }

        return m_bonusAgainstBuildings;
    }

    public void SetBonusAgainsUnits(float pBonus)
    {
        // Adds to the bonus instead of replacing it; after Initialize, two calls with 0.2 give
        // 1.4.
        m_bonusAgainstUnits += pBonus;
    }

    public float GetBonusAgaistUnits()
    {
        if (m_bonusAgainstUnits < 0f)
        {
            m_bonusAgainstUnits = 0f;
        }

        return m_bonusAgainstUnits;
    }

    /// <summary>
    /// Stunning adds a StunEffect and schedules CheckRemoveStun just after the stun time, so a
    /// 2-second stun is checked at 2.01 seconds. The effect is created only when the component is
    /// enabled, its object is active and the time is not negative, but the flag is set either way.
    /// </summary>
    public virtual void SetIsStunned(bool bState, float fStunTime = 0.0f)
    {
        this.m_bIsStunned = bState;

        if (bState == true)
        {
            if( m_bIsStunned == true && enabled == true && gameObject.activeSelf && fStunTime >= 0 )
            {
                new StunEffect(this, fStunTime);

                Scheduler.Execute(CheckRemoveStun, fStunTime + 0.01f);
            }
        }
        else
        {
            // Unstunning destroys each StunEffect found in the effect list.
            List<AttackEffect> pAttackEffects = GetAttackEffectList();
            for (int i = 0; i < pAttackEffects.Count; i++)
            {
                AttackEffect pAttackEffect = pAttackEffects[i];

                if (pAttackEffect is StunEffect)
                {
                    pAttackEffect.Destroy();
                }
            }
        }
    }

    public bool IsStunned()
    {
        return this.m_bIsStunned;
    }

    /// <summary>
    /// Clears the flag only when no StunEffect is left, so an overlapping longer stun keeps the
    /// unit stunned when a shorter stun's check runs.
    /// </summary>
    protected void CheckRemoveStun()
    {
        List<AttackEffect> pAttackEffects = GetAttackEffectList();
        if (pAttackEffects != null)
        {
            for (int i = 0; i < pAttackEffects.Count; i++)
            {
                if (pAttackEffects[i] is StunEffect)
                {
                    return;
                }
            }
        }

        m_bIsStunned = false;
    }

    public bool IsPlayersUnit()
    {
        return GetUnityTeam() == TeamType.TEAM_1;
    }

    public Collider GetCollider()
    {
        // Cached lazily from the collider property.
        if (this.m_pCollider == null)
        {
            this.m_pCollider = collider;
        }
        return this.m_pCollider;
    }

    public float GetColliderRadius()
    {
        // Caches the collider bounds width along x on first use; returns 1 without caching when
        // there is no collider.
        if (m_fColliderRadius <= 0)
        {
            if (GetCollider() == null)
                return 1f;

            m_fColliderRadius = GetCollider().bounds.size.x;
        }

        return m_fColliderRadius;
    }

    public float GetColliderRadiusY()
    {
        // Returns 0 when there is no collider.
        if (m_fColliderRadiusY <= 0 && GetCollider() != null)
        {
            m_fColliderRadiusY = GetCollider().bounds.size.y;
        }

        return m_fColliderRadiusY;
    }

    public virtual Vector3 GetHeightAsVector3()
    {
        // Collider height plus 1 on the y axis, so a 2-unit tall collider gives (0, 3, 0); zero
        // without a collider.
        if (GetCollider() != null)
        {
            Bounds pColliderBoudns = GetCollider().bounds;

            float fYValue = pColliderBoudns.size.y + 1;

            Vector3 pColliderHeight = new Vector3(0, fYValue, 0);

            return pColliderHeight;
        }

        return Vector3.zero;
    }

    public virtual string GetIdleAnim()
    {
        // Level idles pad the level to two digits, so level 3 plays Idle03.
        if (m_bUseLevelIdle)
        {
            return "Idle" + GetLevel().ToString("00");
        }

        return "Idle";
    }
    
    public bool MayReceiveStun()
    {
        // Buildings can be stunned only as towers or main halls; other units only as Enemy or
        // Player types.
        if (this is BaseBuilding)
        {
            BaseBuilding pBuilding = (BaseBuilding)this;

            if (pBuilding.IsTower() || pBuilding.IsMainHall())
                return true;
        }
        else if (GetUnityType() == UnityType.Enemy || GetUnityType() == UnityType.Player)
        {
            return true; 
        }

        return false;
    }

    public float GetHealthBarMaximum()
    {
        return GetCurrentMaxHealth();
    }

    public float GetHealthBarValue()
    {
        return GetHealth();
    }

    Transform IHealthBarInfo.GetTransform()
    {
        return GetTransform();
    }

    private bool m_bMayShowHealthBar = true;

    public void SetShowHealthBar(bool bMayShowHealthBar)
    {
        m_bMayShowHealthBar = bMayShowHealthBar;
    }

    public bool MayShowHealthBar()
    {
        // Dead units and inactive objects never show a bar.
        if (IsDead())
            return false;

        return m_bMayShowHealthBar && this.gameObject.activeInHierarchy;
    }

    public void SetHealthBarView(HealthBarView pView)
    {
        m_pSetHealthBarView = pView;
    }

    public HealthBarView GetHealthBarView()
    {
        return this.m_pSetHealthBarView;
    }

    public Vector2 GetHealthBarScale()
    {
        // Example scales: heroes 1 by 1, enemies and barriers 0.5 by 0.75, main halls 2 by 1,
        // towers 1 by 1; anything else keeps 1 by 1.
        Vector2 vScale = Vector2.one;

        if (this is BaseHero)
        {
            vScale.x = 1f;
        }
        else if (this is BaseEnemy)
        {
            vScale.x = 0.5f;
            vScale.y = 0.75f;
        }
        else if (this is BaseBuilding)
        {
            BaseBuilding pBuilding = (BaseBuilding)this;

            if (pBuilding.IsMainHall())
            {
                vScale.x = 2f;
            }
            else if (pBuilding.IsBarrier())
            {
                vScale.x = 0.5f;
                vScale.y = 0.75f;
            }
            else if (pBuilding.IsTower())
            {
                vScale.x = 1f;
            }
        }

        return vScale;
    }

    public AnimationTrailControl GetWeaponTrail()
    {
        return m_pAnimationTrailControl;
    }

    public void SetWeaponTrail(AnimationTrailControl pTrail)
    {
        m_pAnimationTrailControl = pTrail;

        // The trail is initialized right away only in play mode.
        if (Application.isPlaying == true)
        {
            InitAnimationTrail();
        }
    }

    protected void InitAnimationTrail()
    {
        // Binds the trail to the Animation's GameObject and is skipped when there is no Animation.
        Animation pAnimation = GetAnimation();
        if (pAnimation != null)
        {
            m_pAnimationTrailControl.Init(pAnimation.gameObject);
        }
    }

    protected void OnAnimTrail(string sAnimName)
    {
        m_pAnimationTrailControl.OnAnimate(sAnimName);
    }

    public void SetToCube(bool bCube)
    {
        // Shows the cube and hides every render list object when bCube is true, and does the
        // reverse when it is false.
        if(m_Cube)
        {
            m_Cube.SetActive(bCube);
        }

        foreach(GameObject go in m_RenderList)
        {
            if (go != null)
            {
                go.SetActive(!bCube);
            }
        }
    }

	public void IgnoreAnalytics(bool bIgnore)
	{
		this.m_bIgnoreAnalytics = bIgnore;
	}

    public List<BaseUnity> GetEnemiesAround()
    {
        // Searches within the base attack range from GetAttackRange, filtered through the enemy
        // layer mask.
        return IAHelper.GetEnemiesAround(GetPosition(), GetAttackRange(), GetUnityTeam(), GetEnemyLayer());
    }

    /*
     * Trap Hold System
     */

    public void AddTrapEffect(TrapHoldEffect pTrapEffect)
    {
        // No duplicate check, so the same trap can be added more than once.
        m_lTrapEffects.Add(pTrapEffect);
    }

    public int FindTrapIndex(TrapHoldEffect pTrapEffect)
    {
        // Matches by reference and returns -1 when absent.
        int iIndex = -1;
        for (int i = 0; i < m_lTrapEffects.Count; i++)
        {
            if (object.ReferenceEquals(pTrapEffect, m_lTrapEffects[i]))
            {
                iIndex = i;
                break;
            }
        }

        return iIndex;
    }

    public TrapHoldEffect GetTrapEffect(int iIndex)
    {
        TrapHoldEffect pTrapEffect = null;

        // Out-of-range indexes give null instead of throwing.
        if (iIndex >= 0 && iIndex < m_lTrapEffects.Count)
        {
            pTrapEffect = m_lTrapEffects[iIndex];
        }

        return pTrapEffect;
    }

    public bool HasTrapHoldEffect()
    {
        bool bRet = false;

        // True when any non-null trap still reports itself alive.
        for (int i = 0; i < m_lTrapEffects.Count; i++)
        {
            TrapHoldEffect pTrapEffect = m_lTrapEffects[i];

            if (pTrapEffect != null)
            {
                if (pTrapEffect.IsAlive())
                {
                    bRet = true;
                    break;
                }
            }
        }

        return bRet;
    }
}
