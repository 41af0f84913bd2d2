/*
 * Power-up crate in the scene. DropIt places and shows it, plays a spawn animation that can roll
 * into an idle loop, and may start an expiration timer. When a TEAM_1 hero touches the crate, its
 * Content effect is applied to that hero. The pickup is also written to the replay while
 * recording, and OnCollectionEvent is raised. Expiry raises OnExpirationEvent instead. Both paths
 * return the idle particle effect to its pool. The static helpers spawn GUI particles at the
 * drop's screen-space position.
 */
#define DEBUG_ON

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PowerUpDrop;

public class Drop : MonoBehaviour, Dorvenex.IPackage<PowerUpDrop.IEffect>, DropSystem.IDrop<PowerUpDrop.IEffect> {
	public Drop() {
	}
	// Events
	public event DropSystem.OnCollectionEvent<IEffect>  	 OnCollectionEvent;
	public event DropSystem.OnExpirationEvent<IEffect>  	 OnExpirationEvent;

	// Methods
	public void SetPosition(Vector3 position) {
		gameObject.transform.position = position;
	}

	/// <summary>
	/// Positioned first so the effects spawned in DropIt appear at the new position.
	/// </summary>
	public void DropIt(float expirationTime, Vector3 position) {
		this.SetPosition(position);
		this.DropIt(expirationTime);
	}

	public void DropIt(float expirationTime) {
		this.CreateDropEffect();
		// Activated before StartCoroutine because Unity cannot start a coroutine on an inactive
		// GameObject.
		this.SetVisible(true);
		PlayAnimationSpawn(true);

		// Zero or a negative value means the drop never expires on its own.
		if(expirationTime > 0f){
			StartCoroutine(Expiration(expirationTime));
		}

		// Reset here so a reused drop can be collected again.
		m_bCollected = false;
	}

	public void SetVisible(bool bVisible) {
		gameObject.SetActive(bVisible);
	}

	// ----- Private fields -----
	#region Private arquivements
	protected const string FX_IDLE = "FX_BoxPowerUpIdle";
	protected const string FX_GUI_ON_SPAWN = "FX_PowerUpGUI";
	protected const string FX_GUI_ON_COLLECT = "FX_PowerUpOpenGUI";

	/// <summary>
	/// Set on collection so any later trigger callback is ignored.
	/// </summary>
	protected bool m_bCollected;

	/// <summary>
	/// Child model moved by the spawn, idle and despawn tweens; when it is unassigned, those tweens
	/// do nothing.
	/// </summary>
	[SerializeField] protected Transform m_tModel;
	protected ParticlePoolObject m_pParticleIdle;
	#endregion

	private void CreateDropEffect() {
		// FX Idle
		if(m_pParticleIdle == null){
			SpawnPool pPoolFxIdle = GetPoolFxIdle();
			if (pPoolFxIdle != null){
				m_pParticleIdle = pPoolFxIdle.Spawn<ParticlePoolObject>();
				if(m_pParticleIdle != null){
					m_pParticleIdle.transform.position = transform.position;
				}
			}
		}
		// FX GUI
		Drop.CreateGuiParticle(FX_GUI_ON_SPAWN, transform);
	}

	private void CreatePickUpEffect() {
		Drop.CreateGuiParticle(FX_GUI_ON_COLLECT, transform);
	}

	public IEffect Content {
		get;
		set;
	}

	/// <summary>
	/// Runs on this component, so deactivating the object stops the timer before it fires.
	/// </summary>
	private IEnumerator Expiration(float expirationTime) {
		yield return new WaitForSeconds(expirationTime);
		OnExpirationEvent(this);

		DespawnFxIdle();
	}

	private void OnTriggerEnter(Collider collider) {
		if(m_bCollected == false){
			SolveCollision(collider);
		}
	}

	/// <summary>
	/// Also handles a hero who stays inside the collider, so standing on the drop collects it as
	/// well as entering it.
	/// </summary>
	private void OnTriggerStay(Collider collider) {
		if(m_bCollected == false){
			SolveCollision(collider);
		}
	}

	private void SolveCollision(Collider collider) {
		BaseHero hero = collider.gameObject.GetComponent<BaseHero>();
		if (hero != null) {
			// Only TEAM_1 heroes can collect; others pass through.
			if(hero.IsSameTeam(TeamType.TEAM_1)) {
				// Flagged before ApplyEffect and the event so nothing triggered during them can
				// collect the drop twice.
				m_bCollected = true;
				this.Content.ApplyEffect(hero);
				if(ReplaySystem.Instance.IsRecording) {
					// The replay stores the drop by its index in Ruller's spawned list, together
					// with the hero's position.
					int id = Ruller.GetSpawnedDropIndex(this);
					ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.COLLECT_POWER_UP,
					                                                  ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime,
					                                                  id,
					                                                  hero.GetPosition());
				}
				OnCollectionEvent(collider, this);
				this.DespawnFxIdle();
			}
		}
	}

	/// <summary>
	/// Checked on every enable, so a prefab without a collider fails as soon as it is activated.
	/// </summary>
	private void OnEnable() {
		if(GetComponent<Collider>() == null) {
			throw new PowerUpDrop.Exception("The drop must have a collider!");
		}
	}

	/// <summary>
	/// Calls are compiled in only where CREATE_COLLIDER_ON is defined. It adds a box collider and a
	/// cube look of size 3, raised 3 units. The mesh and material are borrowed from a temporary
	/// primitive, which is then destroyed.
	/// </summary>
	[System.Diagnostics.Conditional("CREATE_COLLIDER_ON")]
	private void CreateCollider() {
		Component collider = GetComponent(typeof(Collider));
		if(collider == null){
			BoxCollider box = gameObject.AddComponent<BoxCollider>();
		}

		if(GetComponent<MeshRenderer>() == null){
			float size = 3f;
			// MeshRenderer.
			GameObject temp = GameObject.CreatePrimitive(PrimitiveType.Cube);
			MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = temp.GetComponent<MeshRenderer>().sharedMaterial;

#region Move the scale of temp to actual drop.
			Vector3 position = gameObject.transform.localPosition;
			gameObject.transform.localPosition = position + Vector3.up*size;
			gameObject.transform.localScale = Vector3.one*size;
#endregion.
			Destroy(temp);
		}

		if(GetComponent<MeshFilter>() == null){
			// MeshFilter.
			GameObject temp = GameObject.CreatePrimitive(PrimitiveType.Cube);
			MeshFilter filter = gameObject.AddComponent<MeshFilter>();
			filter.sharedMesh = temp.GetComponent<MeshFilter>().sharedMesh;
			Destroy(temp);
		}
	}

	public static SpawnPool GetPoolFxIdle() {
		// Specified thatt must be inside of the GAME POOL!
		return DorvenexPools.GetPoolParticle(FX_IDLE);
	}

	/// <summary>
	/// Pools are keyed by the effect name plus Pool and are created from the particle prefab on
	/// first use; if no prefab is found, nothing spawns.
	/// </summary>
	public static void CreateGuiParticle(string sName, Transform tTarget = null) {
		// Get the GUI Pool
		string sPoolName = sName+"Pool";
		SpawnPool pPool = PoolManager.GetInstance().GetPool<SpawnPool>(sPoolName);
		if (pPool == null){
			GameObject prefab = ResourceDefs.GetParticlesPrefab(sName);
			if (prefab != null){
				pPool = SpawnPool.Create(prefab, sPoolName);
			}
		}
		if (pPool != null){
			// Calc spawn position based on the drop position
			Vector3 vSpawnPos;
			if (tTarget == null){
				vSpawnPos = Vector3.zero;
			}else{
				vSpawnPos = DorvenexUtility.GetSceneToGUIPos(tTarget.position);
			}
			// z is set to 5 on every spawn, with or without a target.
			vSpawnPos.z = 5f;

			// Spawn the FX
			pPool.Spawn<ParticlePoolObject>(vSpawnPos);
		}
	}

	private void OnDrawGizmosSelected () {
		Gizmos.color = Color.white;
		// Editor-only aid: draws a wire sphere of radius 12.5 around the selected drop.
		Gizmos.DrawWireSphere (transform.position, 12.5f);
	}

	protected void DespawnFxIdle(){
		// Return the FX to his pool
		if(m_pParticleIdle != null){
			m_pParticleIdle.Despawn();
			m_pParticleIdle = null;
		}
	}

	#region ANIMATIONS
	protected void PlayAnimationSpawn(bool bAutoPlayIdle = false){
		if (m_tModel != null){
			// Stops tweens already running on the model so the spawn tweens do not fight idle or
			// despawn ones.
			CancelAnimation();
			float fTime = 1.5f;
			EZAnimation.CompletionDelegate pCompletionDelegate = OnEndAnimSpawn;
			// Without auto idle, the scale tween ends with no callback and the model stays still
			// after spawning.
			if (!bAutoPlayIdle){
				pCompletionDelegate = null;
			}
			// Scale grows from zero to one with overshoot while the model turns 540 degrees, both
			// over 1.5 seconds.
			AnimateScale.Do(
				m_tModel.gameObject,
				EZAnimation.ANIM_MODE.FromTo,
				Vector3.zero,
				Vector3.one,// MAX
				EZAnimation.backOut,
				fTime,
				0f,
				null,
				pCompletionDelegate
			);
			AnimateRotationEuler.Do(
				m_tModel.gameObject,
				EZAnimation.ANIM_MODE.By,// ANIM_MODE.By
				new Vector3(0,540,0),// Rotate 540 graus
				EZAnimation.linear,
				fTime,
				0f,
				null,
				null
			);
		}
	}

	protected void OnEndAnimSpawn(EZAnimation pAnim){
		// The tween can finish after the drop has been hidden, so idle starts only on an active
		// object.
		if (this.gameObject.activeSelf)
			this.PlayAnimationIdle();
	}

	protected void PlayAnimationIdle(){
		if (m_tModel != null){
			CancelAnimation();
			float fTime = 3f;
			float fSize = 2f;
			float fRotateTime = 4f;
			// Bobs the model between local y 0 and 2 with ping-pong on, alongside a 540 degree
			// turn with ping-pong off.
			AnimatePosition pAnimation = AnimatePosition.Do(
				m_tModel.gameObject,
				EZAnimation.ANIM_MODE.FromTo,
				Vector3.zero,
				new Vector3(0f,fSize,0f),
				EZAnimation.quadraticInOut,
				-fTime,
				0f,
				null,
				null
			);
			pAnimation.pingPong = true;
			AnimateRotationEuler pAnimationEuler = AnimateRotationEuler.Do(
				m_tModel.gameObject,
				EZAnimation.ANIM_MODE.By,
				new Vector3(0f,540,0f),
				EZAnimation.linear,
				-fRotateTime,
				0f,
				null,
				null
			);
			pAnimationEuler.pingPong = false;
		}
	}

	protected void PlayAnimationDespawn(){
		if (m_tModel != null){
			CancelAnimation();
			float fTime = 0.5f;
			// Half-second shrink to zero alongside a 360 degree turn.
			AnimateScale.Do(
				m_tModel.gameObject,
				EZAnimation.ANIM_MODE.FromTo,
				Vector3.one,
				Vector3.zero,
				EZAnimation.quadraticOut,
				fTime,
				0f,
				null,
				null
			);
			AnimateRotationEuler.Do(
				m_tModel.gameObject,
				EZAnimation.ANIM_MODE.By,// ANIM_MODE.By
				new Vector3(0,360,0),// Rotate 360 graus
				EZAnimation.cubicOut,
				fTime,
				0f,
				null,
				null
			);
		}
	}

	protected void CancelAnimation(){
		if (m_tModel != null){
			EZAnimator.instance.Cancel(m_tModel.gameObject);
		}
	}
	#endregion
}
