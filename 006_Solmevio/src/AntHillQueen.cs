/*
 * Runs a unit tied to a main hall building. It takes its team, level and stats from that hall,
 * never takes damage itself, and deals all of its damage through the hall. Update checks the hall
 * is alive, then keeps a target and starts an attack animation: melee when the target is close and
 * on the ground, ranged otherwise. AttackTarget, RangeAttack and OnBulletHit apply splash damage
 * but are never called from this class. When it has no target it plays idle and taunt animations.
 * During the tutorial battle it also shows a talk balloon that rotates through a set of texts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AntHillQueen : BaseUnity, IBulletShooter, IProgressObject
{
	/// <summary>
	/// The punch force is the end value of the balloon tween, and the punch time is both the tween
	/// length and the delay before the balloon is despawned. Wait plus stay puts tutorial messages
	/// 8 seconds apart.
	/// </summary>
	private const float BalloonPunchForce = 8;
	private const float BalloonPunchTime = 0.4f;
	private const float BalloonWaitTime = 4;
	private const float BalloonStayTime = 4;
	
	public EnemyType m_EnemyType = EnemyType.ENEMY_ANTHILL;
	public BUILDING_TYPE m_BuildingType = BUILDING_TYPE.MainHall;

	protected BaseUnity m_pTarget = null;
	protected BaseUnity m_pPreviousTarget = null;
	[SerializeField]
	protected Transform m_rangeAttackPosition;
	/// <summary>
	/// Update sets this to the melee or ranged value when it picks an attack, and AttackTarget
	/// applies it to every unit in the splash.
	/// </summary>
	protected float m_fCurrentAnthillDamage;
	protected float m_fMeleeAttackDamage;
	protected float m_fRangedAttackDamage;

	/// <summary>
	/// Equals attribute bonus 01 divided by 100. A bonus of 100 gives 1.0, so player units take
	/// double damage.
	/// </summary>
	protected float m_fHeroDamageMultiplier;
	/// <summary>
	/// Measured in tiles. SearchEnemiesAround multiplies it by 5 to get a world radius and raises
	/// it to 1 if it is zero or negative.
	/// </summary>
	protected float m_fSplashRangeInTiles;
	/// <summary>
	/// The cooldown is 1 divided by attack speed. The wait time grows toward it each frame and an
	/// attack may start once it reaches it. Both start equal, so the first attack is not delayed.
	/// </summary>
	protected float m_fAttackCoolDown;
	protected float m_fAttackWaitTime;
	/// <summary>
	/// Grows only while there is no live target. SetAnimation resets it for any animation except
	/// Idle2, and CheckPlayTaunt uses it.
	/// </summary>
	protected float m_fIdleTime;

	/// <summary>
	/// Created only in fighting mode. Otherwise it stays null and Update never checks for taunts.
	/// </summary>
	protected VelsaniaTimingChecker m_pTimerTaunt;

	protected SpawnPool m_pCurrentBulletPool = null;
	protected SpawnPool m_pBulletImpactFXPool = null;
	protected SpawnPool m_pRangeAttackMuzzlePool = null;
	protected SpawnPool m_pAnthillMeleeFXPool = null;
	public static string FX_ATTACK_MELEE_2 = "AntHill/FX_OverlordMeleeAttackGround2";
	public static string FX_UPGRADING_MAIN_HALL = "AntHill/_FX_FinishBuildingOverlord"; 

	[SerializeField]
	protected BaseBuilding m_pMainHall;

	protected string m_sAttackingAnimationName;

	private SpawnPool m_pFXUpgradingPool;
	protected ParticlePoolObject m_pUpgradingParticle;

	/// <summary>
	/// While true, Update stops after the balloon update, so no targeting or attacks happen.
	/// </summary>
	protected bool m_bIsPacific;
	protected bool m_bIsSpecialIdle;

	private float m_fLastMsg;
	/// <summary>
	/// Holds an index into LokakiSpeacksLokakiId, not a text id.
	/// </summary>
	private int m_iLastLokakiID;
	protected ObjectProgressIcon m_pProgressBalloon;
	protected string m_sTalkBalloon;
	/// <summary>
	/// Static, so SetEnableTalk switches talking for every instance at once. Initialize turns it
	/// off again.
	/// </summary>
	private static bool m_bEnableTalking = false;
	private static int[] LokakiSpeacksLokakiId = new int[]{
		1491,
		1492,
		1493,
		1494,
		1495
	};

	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset. Here it fills the
	/// attack range trigger from the children.
	/// </summary>
	public void Reset() {
		m_pAttackRangeTrigger = GetComponentInChildren<AttackRange>();
	}
	
	/// <summary>
	/// In managing mode both base.Start and Initialize are skipped, and the taunt timer exists only
	/// in fighting mode.
	/// </summary>
	public override void Start()
	{
		if(!GameModeChanger.IsManaging()){
			base.Start();
			
			Initialize();
		}

		if (GameModeChanger.IsFighting()) {
			m_pTimerTaunt = new VelsaniaTimingChecker(10);
			m_pTimerTaunt.SetDelayRate(1f); 
		}
	}

	/// <summary>
	/// The attack range trigger must be set up before LoadSettings, because LoadSettings sets its
	/// aura range. The main hall reference is dereferenced directly, so a main hall must be found
	/// by this point.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();

		if(m_pAttackRangeTrigger == null){
			m_pAttackRangeTrigger = GetComponentInChildren<AttackRange>();
		}
		m_pAttackRangeTrigger.Initialize(this);
		
		LoadSettings();
		SetCurrentTeam(GetMainHallReference().GetUnityTeam());
		GetMainHallReference().AddReceiveStunCallback(SetIsStunned);
		
		if(m_rangeAttackPosition == null){
			m_rangeAttackPosition = GetTransform();
		}

		m_bIsAlive = true;
		
		// Passing the current damage back in recomputes the melee and ranged values.
		SetAttackDamage(GetCurrentAttackDamage());
		
		m_fAttackCoolDown = 1 / GetCurrentAttackSpeed();
		m_fAttackWaitTime = m_fAttackCoolDown;
		
		SetAnimation(GetIdleAnim(), false);
		MaintainCollider();

		SetEnableTalk(false);
	}

	/// <summary>
	/// Upgrading does not change the result: fighting mode gives "Idle" and any other mode gives
	/// "Idle2", which SetAnimation turns into the rotating special idle.
	/// </summary>
	public override string GetIdleAnim() 
	{
		if(IsUpgrading()){
			if (GameModeChanger.IsFighting()) {
				return "Idle";
			}else{
				return "Idle2";
			}
		}
		
		if (GameModeChanger.IsFighting()) {
			return "Idle";
		}
		return "Idle2";
	}

	/// <summary>
	/// Looks for a collider on this unit, then on its parent, then on its grandparent, and stops at
	/// the first one found. The grandparent lookup sits in a try block, so a missing grandparent is
	/// ignored.
	/// </summary>
	private void MaintainCollider(){
		if(m_pCollider != null){
			return;
		}
		m_pCollider = GetCollider();
		if(m_pCollider != null){
			return;
		}

		m_pCollider = transform.parent.GetComponent<Collider>();
		if(m_pCollider != null){
			return;
		}

		try
		{
			m_pCollider = transform.parent.parent.GetComponent<Collider>();
			if(m_pCollider != null){
				return;
			}
		}catch(System.Exception){}
	}

	/// <summary>
	/// Takes the level from the main hall, then reads enemy data for that type and level. If no
	/// data is found it logs an error and keeps the earlier values.
	/// </summary>
	public virtual void LoadSettings ()
	{
		BaseBuilding pBuildingMH = GetMainHallReference();
		if (pBuildingMH == null)
			return;
		
		SetLevel (pBuildingMH.GetLevel ());
		
		UnitData? pData = GameDataReader.GetEnemyData (m_EnemyType, GetLevel ());
		if (pData != null) {
			LoadAttributes(pData.Value);
			
			m_fHeroDamageMultiplier = pData.Value.GetAttributeBonus01() / 100f;
			m_fSplashRangeInTiles = pData.Value.GetAttributeBonus02();

			m_pAttackRangeTrigger.SetAuraRange(GetAttackRange());

		} else
			Debug.LogError("404 - Anthill lvl: " + GetLevel() + "  data not found - ?:-O");		
	}

	/// <summary>
	/// Registered on the main hall in Initialize, so stuns aimed at the hall land here. After the
	/// base handling it restarts the idle while the hall stands.
	/// </summary>
	public override void SetIsStunned(bool pState, float pStunTime)
	{
		base.SetIsStunned(pState, pStunTime);
		
		if(IsMainHallAlive()){
			SetAnimation(GetIdleAnim(), true, false);
		}
	}

	/// <summary>
	/// Ranged damage treats move speed as a percentage. For example, damage 200 with move speed 50
	/// gives 200 × 0.5 = 100.
	/// </summary>
	public override void SetAttackDamage (float fAttackDamage)
	{
		base.SetAttackDamage(fAttackDamage);

		m_fMeleeAttackDamage = GetCurrentAttackDamage();
		m_fRangedAttackDamage = GetCurrentAttackDamage() * (GetCurrentMoveSpeed() / 100f);
	}

	/// <summary>
	/// Order matters here. Hall death ends the unit, the cooldown advances, and the balloon updates
	/// even while pacific, stunned or upgrading. Only then do the gates, retargeting and attack
	/// choice run.
	/// </summary>
	public void Update()
	{
		if (!IsMainHallAlive()) {
			OnDeath ();
			return;
		}

		// Counts up only while below the cooldown, so the value stops within one frame's delta of
		// it.
		if (m_fAttackWaitTime < m_fAttackCoolDown) {
			m_fAttackWaitTime += Time.deltaTime;
		}

		UpdateTutorialBalloon ();

		if (m_bIsPacific)
			return;

		if (IsStunned())
			return;

		if(IsUpgrading()){
			return;
		}

		// While an attack clip plays, the unit only keeps facing its target, so a new attack
		// cannot interrupt the current one.
		if(GetAnimation().IsPlaying(m_sAttackingAnimationName)){
			LookAtTarget();
			return;
		}

		ResetTarget ();
		if (m_pTarget != null && !m_pTarget.IsDead ()) {
			if (m_fAttackWaitTime >= m_fAttackCoolDown) {
				LookAtTarget ();

				float fDistanceToTarget = Vector3.Distance (m_pTarget.GetTransform().position, GetTransform().position);
				
				string attackAnimName = null;
				// A target within 22.5 world units that is not flying gets melee. A flying target
				// always gets Attack02 and ranged damage, whatever its distance.
				if (fDistanceToTarget <= 22.5f && !m_pTarget.IsFlying()) {
					attackAnimName = GetAttackAnimationName();
					m_fCurrentAnthillDamage = m_fMeleeAttackDamage;
				} else {
					attackAnimName = "Attack02";
					m_fCurrentAnthillDamage = m_fRangedAttackDamage;
				}
					
				if (!string.IsNullOrEmpty(attackAnimName)) {
					m_sAttackingAnimationName = attackAnimName;
					float fAttackAnimSpeedFactorOrig = DorvenexUtility.CalculateAnimationSpeed (this, attackAnimName);
					
					// The cooldown restarts when the animation starts, not when damage lands.
					m_fAttackWaitTime = 0f;
					SetAnimation(attackAnimName, true, false);
				}
			}
		} else {
			// Runs only when there is no live target, so taunts happen only when the unit has
			// nothing to fight.
			m_fIdleTime += Time.deltaTime;

			if(m_pTimerTaunt != null && m_pTimerTaunt.MayEndFrame(true)){
				CheckPlayTaunt();
			}
		}
	}

	/// <summary>
	/// Every 8 seconds it draws a random text index. It redraws up to 10 times to avoid repeating
	/// the last one, so with five texts a repeat needs ten draws in a row to hit the same index.
	/// Because the last index starts at 0, the first draw also avoids index 0.
	/// </summary>
	private void UpdateTutorialBalloon()
	{
		if (m_bEnableTalking && TutorialBattle.IsRunning())
		{
			if(Time.time - m_fLastMsg > BalloonWaitTime + BalloonStayTime){
				MaintainCollider();

				m_fLastMsg = Time.time;
				
				int i = m_iLastLokakiID;
				int nTries = 0;
				while(m_iLastLokakiID == i && nTries++ < 10){
					i = UnityEngine.Random.Range(0, LokakiSpeacksLokakiId.Length);
				}
				m_iLastLokakiID = i;
				
				string sText = Lokaki.GetText(LokakiSpeacksLokakiId[i]);
				
				SetTalkBalloon(sText);
				// The one-argument overload with 4 schedules the hide through Invoke.
				DisableBalloon(BalloonStayTime);
			}
		}
	}

	public static void SetEnableTalk(bool bTalk)
	{
		m_bEnableTalking = bTalk;
	}
	
	/// <summary>
	/// Clearing the flag lets the next Idle2 request start a fresh special idle coroutine.
	/// </summary>
	protected void OnDisable()
	{
		m_bIsSpecialIdle = false;
	}

	public override float TakeDamage (float fDamage, Vector3 pHitPoint, DamageType eDamageType, ATTACK_TYPE eAttackType, BaseUnity pDamageCauser)
	{
		//Anthill don't take any damage
		return 0;
	}

	/// <summary>
	/// "Idle2" starts the special idle coroutine and leaves the idle timer alone. Any other name
	/// stops that coroutine, plays the clip only if it exists, and resets the idle timer even when
	/// the clip is missing.
	/// </summary>
	public void SetAnimation(string sName, bool bSmooth = true, bool bInvokeOnComplete = false)
	{
		if(sName == "Idle2")
		{	//SPECIAL IDLE: play all the idle animations
			SpecialIdlePlay();
		}
		else
		{
			SpecialIdleStop();
			if (GetAnimation().GetClip (sName) != null) {
				if(bSmooth){
					GetAnimation ().CrossFade (sName);
				}else{
					GetAnimation ().Play (sName);
				}
			}
			
			m_fIdleTime = 0f;
		}

		SetUpgradingParticleVisible(IsUpgrading());
		OnAnimTrail(sName);
	}
	
	/// <summary>
	/// Update calls this on every frame once the hall is down. The m_bIsAlive guard makes the
	/// animation, sound and achievement happen only once. Dying plays at once and DyingLoop is
	/// queued after it.
	/// </summary>
	public void OnDeath()
	{	
		if(m_bIsAlive){
			m_bIsAlive = false;

			if ( GetAnimation () != null ) {
				bool bHasDeath   = GetAnimation()["DyingLoop"] != null;
				if (bHasDeath)
				{
					GetAnimation().Stop();	//NO HABIA STOP ANIMACION EN LAS FORMAS AMORFAS Y ROMPIA LA ANIMACION DEATH
				}

				SetAnimation("Dying", false);
				if (bHasDeath)
				{
					GetAnimation().CrossFadeQueued("DyingLoop");
				}
			}
			VelsaniaAudioList.GetInstance().Play("Anthill-death", 0f);

			if (!Tutorial.IsRunning()) {
				AchieveController.GetInstance ().UpdateAchievement (AchievementDefs.EVENT_TYPE.ANTHILL_DESTROYED, 1);
			}
		}
	}

	/// <summary>
	/// Picks a new target only when there is none or the current one is dead or invincible. The
	/// nearest enemy comes from the attack range trigger, and the change event and replay entry are
	/// sent only when one is found.
	/// </summary>
	private void ResetTarget()
	{
		if (m_pTarget == null || m_pTarget.IsDead() || m_pTarget.IsInvencible() ) {
			BaseUnity pClosest = m_pAttackRangeTrigger.GetClosestEnemy(GetPosition(), null);
			if (pClosest != null) {
				RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnTowerChangeTarget, this, pClosest );
			}
			m_pTarget = pClosest;
			if (m_pTarget != null) {
				ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.OVERLORD_ATTACK, ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime, new object[]{
					m_pTarget.m_iDuringBattleId
				});
			}
		}
	}

	public void SetTarget(BaseUnity pTarget)
	{
		m_pTarget = pTarget;
	}

	/// <summary>
	/// Takes the entering unit only when there is no target yet and it is on another team. The unit
	/// turns to face it with the height flattened, so it turns on the horizontal plane only.
	/// </summary>
	public override void OnEnemyEnterInAttackRange(BaseUnity pEnemy)
	{
		if (!m_bIsAlive)
			return;

		if(IsUpgrading()){
			return;
		}

		base.OnEnemyEnterInAttackRange(pEnemy);
		//if there is no other enemy into range.
		if (m_pTarget == null && pEnemy.GetUnityTeam() != GetUnityTeam()) {
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnTowerChangeTarget, this, pEnemy );
			m_pTarget = pEnemy;
			ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.OVERLORD_ATTACK, ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime, new object[]{
				m_iDuringBattleId,
				m_pTarget.m_iDuringBattleId
			});
			Vector3 objectivePos = pEnemy.GetTransform().position;
			objectivePos.y = GetTransform().position.y;
			LookAtPoint (objectivePos, false);
		}
	}
	
	/// <summary>
	/// Drops the target if it is the one leaving, then picks the first enemy still within attack
	/// range and queues the idle cross-fade.
	/// </summary>
	public override void OnEnemyExitFromAttackRange(BaseUnity pEnemy)
	{
		if (!m_bIsAlive)
			return;

		base.OnEnemyExitFromAttackRange(pEnemy);

		if (pEnemy == m_pTarget) {
			m_pTarget = null;
		}

		List<BaseUnity> pEnemiesAround = IAHelper.GetEnemiesAround(GetPosition(), GetAttackRange(), GetUnityTeam(), GetEnemyLayer(), false);
		if(pEnemiesAround != null && pEnemiesAround.Count > 0){
			// After an exit, the first enemy in the list returned is used; it is not chosen at
			// random.
			BaseUnity pFirst = pEnemiesAround[0];
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnTowerChangeTarget, this, pFirst );
			m_pTarget = pFirst ;
		}

		DirectCrossFade(GetIdleAnim(), 0);
	}

	/// <summary>
	/// Damages every enemy unit within the splash radius around the target, not only the target.
	/// Nothing is hit if the target evades. The idle is queued afterward whether or not damage
	/// landed.
	/// </summary>
	public void AttackTarget()
	{
		if (m_pTarget != null && !m_pTarget.TryEvade())
		{
			List<BaseUnity> pEnemies = SearchEnemiesAround(m_pTarget.GetTransform().position);

			if (pEnemies.Count > 0)
			{
				VelsaniaAudioList.GetInstance().Play("Anthill_MeleeAttack1", 0f);

				for(int i = 0 ; i < pEnemies.Count ; i++)
				{
					BaseUnity pEnemy = pEnemies[i];
					
					ApplyFinalDamage(pEnemy, m_fCurrentAnthillDamage);

					Vector3 vEnemyPosition = pEnemy.GetTransform().position;
					// The effect height replaces y with half the unit's height. It is not added to
					// the unit's position.
					vEnemyPosition.y       = pEnemy.GetHeightAsVector3().y * 0.5f;

					SpawnPool pSpawnPoolFXMelee = null;
					// Attack03 is the finishing move picked by GetAttackAnimationName, and it uses
					// its own effect pool.
					if ( GetAnimation().IsPlaying("Attack03") ) { //ataque03 instakill
						pSpawnPoolFXMelee = DorvenexPools.GetPoolParticle(AntHillQueen.FX_ATTACK_MELEE_2,1,1);
					} else {
						pSpawnPoolFXMelee = GetAnthillMeleeFXPool();
					}
								
					if (pSpawnPoolFXMelee != null)
					{
						pSpawnPoolFXMelee.Spawn<ParticlePoolObject>(vEnemyPosition, Quaternion.identity, null);
					}
				}
			}
		}

		if(IsMainHallAlive()){
			DirectCrossFade(GetIdleAnim(), 0.2f);
		}
	}
	
	/// <summary>
	/// Only launches the bullet and its muzzle effect. Damage is applied later in OnBulletHit when
	/// the bullet reports a hit. The idle is queued only when both a bullet pool and a target
	/// exist.
	/// </summary>
	public void RangeAttack()
	{
		if (GetCurrentBulletPool() && m_pTarget != null )
		{
			DirectShootBullet pBullet = GetCurrentBulletPool().Spawn<DirectShootBullet>(m_rangeAttackPosition.position, m_rangeAttackPosition.rotation, null);
			
			if (pBullet)
			{
				VelsaniaAudioList.GetInstance().Play("Anthill_RangedAttack", 0f);
				if(GetRangeAttackMuzzlePool() != null){
					ParticlePoolObject pFXRangeActivation = GetRangeAttackMuzzlePool().Spawn<ParticlePoolObject>(m_rangeAttackPosition.position , Quaternion.identity, null);
					pFXRangeActivation.GetTransform().position = m_rangeAttackPosition.position;
				}

				pBullet.Initialize(this, m_pTarget, m_pTarget.GetTransform().position, 0f, 0f);
				pBullet.StartShoot(this, m_pTarget );
			}
			
			if(IsMainHallAlive()){
				DirectCrossFade(GetIdleAnim(), 0.2f);
			}
		}
	}

	/// <summary>
	/// The radius is tiles × 5, so 2 tiles search 10 world units. The bitmask limits the search to
	/// colliders on physics layer 25, and only units on another team are kept.
	/// </summary>
	public List<BaseUnity> SearchEnemiesAround(Vector3 pPosition)
	{
		if (m_fSplashRangeInTiles <= 0)
			m_fSplashRangeInTiles = 1;

		Collider[] pCollideds = Physics.OverlapSphere(pPosition, m_fSplashRangeInTiles * 5 , 1 << 25); 
		List<BaseUnity> pList = new List<BaseUnity> ();
		for (int i = 0; i < pCollideds.Length; i ++) {
			BaseUnity pUnit = pCollideds[i].GetComponent<BaseUnity>();
			if (pUnit != null && pUnit.GetUnityTeam() != GetUnityTeam()) {	
				pList.Add(pUnit);
			}
		}
		return pList;
	}

	/// <summary>
	/// The splash is centered on the current target while there is one, otherwise on the unit the
	/// bullet hit. It always uses the ranged damage value, not the last value Update chose.
	/// </summary>
	public void OnBulletHit (BaseBullet.BULLET_HIT_INFO hitInfo)
	{
		if (hitInfo.m_pHitTarget != null)
		{
			VelsaniaAudioList.GetInstance().Play("Anthill_RangedAttack_Impact", 0f);
			Vector3 rangeAttackTargetPos = hitInfo.m_pHitTarget.GetTransform().position;
			if(m_pTarget != null){
				rangeAttackTargetPos = m_pTarget.GetTransform().position;
			}

			List<BaseUnity> pEnemies = SearchEnemiesAround(rangeAttackTargetPos);
			for(int i = 0 ; i < pEnemies.Count ; i++)
			{
				ApplyFinalDamage(pEnemies[i], m_fRangedAttackDamage);
			}
			
			hitInfo.m_pBullet.Despawn(false);
			
			GetAnthillBulletImpactPool().Spawn<ParticlePoolObject>(hitInfo.m_pHitTarget.GetTransform().position, Quaternion.identity, null);
		}
	}
	
	/// <summary>
	/// Player units get the hero bonus: 100 damage with multiplier 1 becomes 100 + 100 = 200. The
	/// damage is applied through the main hall with the amount negated, so the hall is the source.
	/// </summary>
	public void ApplyFinalDamage(BaseUnity pTarget, float fDamage)
	{
		if(pTarget != null)
		{
			float fFinalDamage = fDamage;
			if (pTarget.GetUnityType () == UnityType.Player) {
				fFinalDamage += (fFinalDamage * m_fHeroDamageMultiplier );		//anthill boost per hero is 100% = 1
			}
			m_pMainHall.ApplyDamage (pTarget, -fFinalDamage, pTarget.GetTransform().position, DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK);
		}
	}

	#region GET POOLS

	/// <summary>
	/// Cached after the first lookup. If no pool is registered under the name, one is created from
	/// the particle prefab.
	/// </summary>
	public SpawnPool GetRangeAttackMuzzlePool()
	{
		if(m_pRangeAttackMuzzlePool == null){
			m_pRangeAttackMuzzlePool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Anthill_RangeAttackActivationPool");
			
			if (m_pRangeAttackMuzzlePool == null) {
				var pAnthillMuzzle = ResourceDefs.GetParticlesPrefab("AntHill/FX_Anthill_RangeAttackActivation");
				m_pRangeAttackMuzzlePool = SpawnPool.Create(pAnthillMuzzle, "FX_Anthill_RangeAttackActivationPool", true, 2, 0);
			}
		}
		return m_pRangeAttackMuzzlePool;
	}
	
	/// <summary>
	/// Same lazy lookup-then-create pattern as the muzzle pool, using the bullet prefab.
	/// </summary>
	public virtual SpawnPool GetCurrentBulletPool()
	{
		if (m_pCurrentBulletPool == null) {
			m_pCurrentBulletPool = DorvenexPools.GetBulletPool("AnthillBullet",0,0);
			
			if (m_pCurrentBulletPool == null) {
				var pBulletPrefab = ResourceDefs.GetBulletPrefab("AnthillBullet");
				m_pCurrentBulletPool = SpawnPool.Create(pBulletPrefab, "AnthillBulletsPool", true, 3, 0);	//did a default to remember the name of the pool
			}
		}
		return m_pCurrentBulletPool;
	}

	/// <summary>
	/// Only looks the pool up and never creates one, so it can return null. AttackTarget checks for
	/// that.
	/// </summary>
	public SpawnPool GetAnthillMeleeFXPool()
	{
		if (m_pAnthillMeleeFXPool == null) {
			m_pAnthillMeleeFXPool = DorvenexPools.GetPoolParticle("FX_Anthill_MeleeAttack",0,0);
		}
		return m_pAnthillMeleeFXPool;
	}
	
	public SpawnPool GetAnthillBulletImpactPool()
	{
		if (m_pBulletImpactFXPool == null) {
			m_pBulletImpactFXPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Anthill_RangeAttackImpactPool");
		}

		return m_pBulletImpactFXPool;
	}

	#endregion

	#region UPGRADE

	/// <summary>
	/// The cached hall is returned once set. Otherwise it scans halls of m_BuildingType for a main
	/// hall model whose queen is this unit, and the loop runs to the end, so the last match wins. A
	/// null result is not cached, so the next call scans again.
	/// </summary>
	public BaseBuilding GetMainHallReference()
	{
		if(m_pMainHall == null)
		{
			EncodedList<BaseBuilding> pMainHalls = BuildingsInfoManager.GetInstance().GetBuildingList(m_BuildingType);
			if(pMainHalls == null)
				return null;
			
			for(int i = 0 ; i < pMainHalls.Count ; i++)
			{
				BaseBuilding pMainHall = pMainHalls[i];
				if(pMainHall != null)
				{
					if(pMainHall.GetBuildingModel() is BuildingModelMainHall)
					{
						BuildingModelMainHall pModelMH = (BuildingModelMainHall)pMainHall.GetBuildingModel();
						if(pModelMH.GetQueen() == this)
						{
							m_pMainHall = pMainHall;
						}
					}
				}
			}
		}

		return m_pMainHall;
	}

	/// <summary>
	/// Reads the field directly rather than calling GetMainHallReference, so it stays false until
	/// the reference has been set.
	/// </summary>
	public bool IsMainHallAlive()
	{
		if (m_pMainHall != null) {
			return m_pMainHall.IsAlive();
		}
		return false;
	}

	/// <summary>
	/// The current target is saved only on the change into pacific, so repeated calls do not
	/// overwrite it with null. Leaving pacific restores the saved target if it is alive, otherwise
	/// takes the first enemy in range. The flag is set last, after the idle animation restarts.
	/// </summary>
	public void SetPacific(bool bPacific)
	{
		if (bPacific) {
			if(!m_bIsPacific){
				m_pPreviousTarget = m_pTarget;
			}
			m_pTarget = null;
		} else {
			if(m_pPreviousTarget != null && !m_pPreviousTarget.IsDead()){
				m_pTarget = m_pPreviousTarget;
			}else{
				List<BaseUnity> pEnemiesAround = IAHelper.GetEnemiesAround(GetPosition(), GetAttackRange(), GetUnityTeam(), GetEnemyLayer(), false);
				if(pEnemiesAround != null && pEnemiesAround.Count > 0){
					m_pTarget = pEnemiesAround[0];
				}
			}
			m_pPreviousTarget = null;
		}
		if(!IsDead()){
			SetAnimation(GetIdleAnim(), true, false);
		}
		m_bIsPacific = bPacific;
	}

	protected bool IsUpgrading()
	{
		BaseBuilding pMainHall = GetMainHallReference();
		if (pMainHall != null && pMainHall.IsUpgrading()) {
			return true;
		}
		return false;
	}

	#endregion

	#region PREFAB EDITING
	/// <summary>
	/// Editor only. The last child whose lowercase name contains the helper text becomes the ranged
	/// launch point, and the main hall is taken from the parent's children.
	/// </summary>
	public void _editorScanModel()
	{
		if(!Application.isEditor){
			return;
		}

		Transform[] pTransforms = GetComponentsInChildren<Transform>(true);
		for(int i = 0 ; i < pTransforms.Length ; i++){
			Transform t = pTransforms[i];
			string sName = t.name.ToLower();
			if(sName.Contains("magic_def_helper_l")){
				m_rangeAttackPosition = t;
			}
		}

		DorvenexUtility.SetAsDummy(m_rangeAttackPosition);

		//The parent of the model MUST be the MainHall: (we could need it to know which mainhall is referenced)
		Transform pParent = transform.parent;
		if(pParent != null){
			m_pMainHall = pParent.GetComponentInChildren<BaseBuilding>();
		}else{
			m_pMainHall = null;
		}
	}
	#endregion

	/// <summary>
	/// Attack03 is picked when that clip exists and the target would die from one melee hit. For
	/// example, 80 health against 100 melee damage gives Attack03. Otherwise Attack01 is used.
	/// </summary>
	protected string GetAttackAnimationName()
	{
		string sAnim = null;
		if(GetAnimation().GetClip("Attack03") != null){
			if(m_pTarget != null && m_pTarget.GetHealth() <= m_fMeleeAttackDamage){
				sAnim = "Attack03";		
			}else{
				sAnim = "Attack01";
			}
		}else{
			sAnim = "Attack01";
		}
		return sAnim;
	}

	/// <summary>
	/// When shown, the particle is spawned once, and the billboard X merge is set if present. It is
	/// then parented to a model child whose underscore-split name holds a part containing the body
	/// text. Only the inner loop breaks, so the last matching child wins.
	/// </summary>
	public void SetUpgradingParticleVisible(bool bVisible)
	{
		SpawnPool pPool = GetFXPoolUpgrading();
		
		if(pPool == null)
			return;
		
		if(bVisible){
			if(m_pUpgradingParticle == null){
				m_pUpgradingParticle = pPool.Spawn<ParticlePoolObject>();
				SimpleBillboard pBill = m_pUpgradingParticle.GetComponent<SimpleBillboard>();
				if(pBill != null){
					pBill.m_fMergeX = 0.3f;
				}


				for(int i = 0 ; i < m_unityModel.childCount ; i++){
					string[] sNameSplited = m_unityModel.GetChild(i).name.ToLower().Split('_');
					for(int j = 0 ; j < sNameSplited.Length ; j++){
						string s = sNameSplited[j];
						if(s.Contains("body_01")){
							m_pUpgradingParticle.GetTransform().parent = m_unityModel.GetChild(i);
							break;
						}
					}
				}
			}
		}else{
			if(m_pUpgradingParticle != null){
				pPool.Despawn (m_pUpgradingParticle.gameObject);
			}
		}
	}

	private SpawnPool GetFXPoolUpgrading()
	{
        return null;
	}

	/// <summary>
	/// Attribute changes recompute the cooldown and make the next attack ready at once.
	/// </summary>
	public override void OnUnityAttrUpdated ()
	{
		base.OnUnityAttrUpdated ();

		m_fAttackCoolDown = 1 / GetCurrentAttackSpeed();
		m_fAttackWaitTime = m_fAttackCoolDown;
	}


	/// <summary>
	/// Taunts need the Taunt clip, the idle playing, and more than 40 seconds idle. The chance per
	/// check is (idle − 40) × 0.1: 45 seconds gives 0.5, and 50 seconds or more makes it certain.
	/// </summary>
	protected void CheckPlayTaunt()
	{
		AnimationClip pClip = GetAnimation().GetClip("Taunt");
		if ( pClip == null ) {
			return;
		}

		string idleAnimName = GetIdleAnim();
		if (GetAnimation() != null && GetAnimation().IsPlaying(idleAnimName) 
		    && m_fIdleTime > 40 && UnityEngine.Random.value < (m_fIdleTime - 40)*0.1f ) {
			PlayAnimationTaunt();
		}
	}
	
	protected void OnEndTauntAnim()
	{
		if (m_pTarget == null || m_pTarget.IsDead()) {
			SetAnimation(GetIdleAnim(), true);
		}
	}
	
	/// <summary>
	/// The unit turns toward the first player unit without flattening its height. OnEndTauntAnim is
	/// scheduled one fixed step before the clip ends. Playing Taunt through SetAnimation resets the
	/// idle timer, so another taunt needs 40 more seconds.
	/// </summary>
	public void PlayAnimationTaunt()
	{
		AnimationClip pClip = GetAnimation().GetClip("Taunt");
		if ( pClip == null ) {
			return;
		}

		//look at player
		if(GameWorld.HasInstance() 
		   && GameWorld.GetUnitsManager() != null
		   && GameWorld.GetUnitsManager().GetPlayer().Count > 0){
			BaseUnity pUnity = GameWorld.GetUnitsManager().GetPlayer()[0];
			if(pUnity != null && !pUnity.IsDead()){
				LookAtPoint (pUnity.GetTransform().position, false);
			}
		}

		SetAnimation("Taunt", true);

		float fTime = pClip.length - Time.fixedDeltaTime;
		Scheduler.Execute(OnEndTauntAnim, fTime);

		float fCheckRangeGuiss = 0.6f;
		VelsaniaAudioList.GetInstance().Play("Anthill_Taunt", fCheckRangeGuiss);
	}
	
	/// <summary>
	/// Turns only toward a live target that is not invincible, with the height flattened so the
	/// turn is horizontal.
	/// </summary>
	protected void LookAtTarget()
	{
		if(m_pTarget != null && m_pTarget.IsAlive() && !m_pTarget.IsInvencible()){
			Vector3 objectivePos = m_pTarget.GetTransform().position;
			objectivePos.y = GetTransform().position.y;
			LookAtPoint (objectivePos, false);
		}
	}
	
	protected void SpecialIdlePlay()
	{
		if(!m_bIsSpecialIdle)
		{
			m_bIsSpecialIdle = true;
			StartCoroutine(_SpecialIdle());
		}
	}
	
	/// <summary>
	/// StopAllCoroutines ends every coroutine on this component, including a pending balloon
	/// despawn, not just the special idle.
	/// </summary>
	protected void SpecialIdleStop()
	{
		if(m_bIsSpecialIdle)
		{
			m_bIsSpecialIdle = false;
			StopAllCoroutines();
		}
	}

	/// <summary>
	/// Needs all three clips, or it plays Idle2 and ends. It plays Idle3a or Idle3b a random 8 to
	/// 12 times, then switches to the other. Each ordinary pass adds 0.05 to the bonus chance, so
	/// after 20 passes it is certain. The chance is only tested on Idle3b, and it resets to zero
	/// after Idle3_Bonus plays.
	/// </summary>
	protected IEnumerator _SpecialIdle()
	{
		float[] vIdleDuration            = new float[2];
		string[] vIdleName               = new string[]{"Idle3a"
			,"Idle3b"};
		float fIdleDurationInserted      = 0f;

		AnimationClip pClip1 = GetAnimation().GetClip(vIdleName[0]);
		AnimationClip pClip2 = GetAnimation().GetClip(vIdleName[1]);
		AnimationClip pClip3 = GetAnimation().GetClip("Idle3_Bonus");
		if (pClip1 != null && pClip2 != null && pClip3 != null) {
			vIdleDuration[0] = pClip1.length;
			vIdleDuration[1] = pClip2.length;
			fIdleDurationInserted = pClip3.length;
		}else{
			GetAnimation().Play("Idle2");
			yield break;
		}

		int iRemainingIdle               = GetRandomIdleCount();
		int iCurrentIdle                 = UnityEngine.Random.Range(0, vIdleName.Length);
    	float fInsertIdleProbability = 0f;

		while(m_bIsSpecialIdle)
		{
			GetAnimation().CrossFade(vIdleName[iCurrentIdle], 0.5f);
			yield return null;

			// On the last repetition it waits the clip length minus the 0.5 second cross-fade
			// overlap, then moves to the other index modulo 2.
			if(--iRemainingIdle <= 0)
			{
				yield return new WaitForSeconds(vIdleDuration[iCurrentIdle] - 0.5f);

				iCurrentIdle++;
				iCurrentIdle %= vIdleName.Length;
				
				iRemainingIdle = GetRandomIdleCount();
			}
			else if(iCurrentIdle == 1 && UnityEngine.Random.value < fInsertIdleProbability)
			{
				yield return new WaitForSeconds(vIdleDuration[iCurrentIdle] - 0.5f);

				// Stop may have been called during the wait, so the loop exits here before
				// cross-fading to the bonus clip.
				if(!m_bIsSpecialIdle)
				{
					yield break;
				}
				
				fInsertIdleProbability = 0f;
				
				GetAnimation().CrossFade("Idle3_Bonus", 0.5f);
				
				yield return new WaitForSeconds(fIdleDurationInserted - 0.5f);
			}
			else
			{
				fInsertIdleProbability += 0.05f;
				yield return new WaitForSeconds(vIdleDuration[iCurrentIdle]);
			}
		}
	}
	
	/// <summary>
	/// Random.Range for integers excludes the upper bound, so this returns 8 to 12.
	/// </summary>
	protected int GetRandomIdleCount()
	{
		int iMax = 2*6;
		return UnityEngine.Random.Range(8, iMax+1);
	}

	/// <summary>
	/// The balloon is spawned once and sits 4 units below the unit's height offset. Showing tweens
	/// the balloon's offset from 0 to 8 over 0.4 seconds through OnUpdateOffset. Hiding tweens it
	/// back and despawns the balloon once the tween ends.
	/// </summary>
	protected void SetProgressBalloonVisible(bool bVisible)
	{
		SpawnPool pProgressBalloonPool = DorvenexPools.GetObjectProgressIconPool();
		if(pProgressBalloonPool == null){
			return;
		}

		if(bVisible){
			if(m_pProgressBalloon == null){
				m_pProgressBalloon = pProgressBalloonPool.Spawn<ObjectProgressIcon>();
				if(m_pProgressBalloon != null){
					m_pProgressBalloon.SetTarget(this);
					m_pProgressBalloon.SetPreOffset(GetHeightAsVector3() - new Vector3(0 , 4 , 0));
				}
			}

			if(m_pProgressBalloon != null){
				iTween.ValueTo(m_pProgressBalloon.gameObject, iTween.Hash(
					"from"		, 0f,
					"to"		, BalloonPunchForce,
					"time"		, BalloonPunchTime,
					"easetype"	, iTween.EaseType.easeInBack, 
					"onupdate"	, "OnUpdateOffset",
					"name"		, "AntHillQueen_Balloon"
					));
			}
		}else{
			if(m_pProgressBalloon != null){
				iTween.ValueTo(m_pProgressBalloon.gameObject, iTween.Hash(
					"from"		, BalloonPunchForce,
					"to"		, 0,
					"time"		, BalloonPunchTime,
					"easetype"	, iTween.EaseType.easeInBack, 
					"onupdate"	, "OnUpdateOffset",
					"name"		, "AntHillQueen_Balloon"
				));
				
				StartCoroutine(DespawnBalloon(pProgressBalloonPool, BalloonPunchTime));	
			}
		}
	}

	/// <summary>
	/// Clearing the text after despawn makes the progress getters return -1 again.
	/// </summary>
	private System.Collections.IEnumerator DespawnBalloon(SpawnPool pool, float fTime)
	{
		yield return new WaitForSeconds(fTime);
		pool.Despawn(m_pProgressBalloon.gameObject);
		m_pProgressBalloon.SetTarget(null);
		m_pProgressBalloon = null;
		m_sTalkBalloon = null;
	}

	/// <summary>
	/// This parameterless overload exists for Invoke, which calls methods by name without
	/// arguments. It hides the balloon at once.
	/// </summary>
	public void DisableBalloon()
	{
		DisableBalloon(0);
	}
	public void DisableBalloon(float fTime)
	{
		if(fTime > 0){
			Invoke("DisableBalloon", fTime);
		}else{
			SetProgressBalloonVisible(false);
		}
	}

	/// <summary>
	/// A null text hides the balloon. Any other text shows it, and GetStateText then returns that
	/// text.
	/// </summary>
	public void SetTalkBalloon(string sText)
	{
		m_sTalkBalloon = sText;
		
		if(sText == null){
			SetProgressBalloonVisible(false);
		}else{
			SetProgressBalloonVisible(true);
		}
	}
	
	#region IProgressObject implementation
	/// <summary>
	/// Returns 0 while a talk text is set and -1 otherwise, and GetProgressTotalTime does the same.
	/// </summary>
	public long GetProgressRemainingTick ()
	{
		if(m_sTalkBalloon != null){
			return 0;
		}else{
			return -1;
		}
	}
	
	public long GetProgressTotalTime ()
	{
		if(m_sTalkBalloon != null){
			return 0;
		}else{
			return -1;
		}
	}

	public string GetStateText ()
	{
		return m_sTalkBalloon;
	}

	public bool ShowProgress ()
	{
		return false;
	}


	/// <summary>
	/// The explicit interface property hands IProgressObject the component's own transform.
	/// </summary>
	Transform IProgressObject.transform {
		get {
			return base.transform;
		}
	}
	#endregion

	public override BaseUnity GetTarget()
	{
		return m_pTarget;
	}

    #region animation
	/// <summary>
	/// fDelay is passed to CrossFadeQueued as its fade length. The call is skipped when the clip is
	/// missing.
	/// </summary>
	protected void DirectCrossFade(string sAnimation, float fDelay = 0)
	{
		if (GetAnimation() != null && GetAnimation().GetClip(sAnimation) != null) {
			GetAnimation ().CrossFadeQueued (sAnimation, fDelay);
		}
	}
	#endregion
}
