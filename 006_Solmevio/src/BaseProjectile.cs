using UnityEngine;
using System.Collections;

/// <summary>
/// Pooled projectile. When it has a pool it is returned there, otherwise it is destroyed, and
/// particles are stopped before a deferred return so the effect can fade.
/// </summary>
public class BaseProjectile : BaseMonoBehaviour, IPoolObject {
    //--------------------------------------------------------------------------
    protected ParticleSystem[] m_vParticles = null;
    //--------------------------------------------------------------------------
    // Despawn delay, Use this when there is a delay between the time of projects
    // end and the effect terminates. Input value in seconds.
    //
    // 終了するエフェクトがまで遅延の必要がある時に使用する。秒を入力
    //--------------------------------------------------------------------------
    [SerializeField]
    protected float m_fDespawnDelay;
    //--------------------------------------------------------------------------
    // Flag to determine whether the local will return to the parent source pool
    //
    // ローカル位置をソース・プールの位置に戻すかのフラッグ
    //--------------------------------------------------------------------------
    [SerializeField]
    protected bool m_bDespawnResetParent;
    //--------------------------------------------------------------------------
    protected bool m_bWaitingEndLife = false;
    //--------------------------------------------------------------------------
    private IPool m_pool = null;
    //==========================================================================
    public BaseProjectile() {
    }
    //--------------------------------------------------------------------------
    protected virtual void Update() {
        // Flag is cleared before Despawn so the forced return runs once, not every frame until the
        // pool deactivates the object.
        if (m_bWaitingEndLife && !IsAlive()) {
            m_bWaitingEndLife = false;
            Despawn(true);
        }
    }
    //--------------------------------------------------------------------------
    public virtual void Despawn(bool bForce = false) {
        if (this.PoolOwner != null) {
            // A negative delay or bForce returns the object at once with particles left as they
            // are; zero still stops particles before returning.
            if (bForce || m_fDespawnDelay < 0) {
                this.PoolOwner.Despawn(gameObject);
            }
            // Deferred Despawn
            else {
                // Stop particle when waiting
                StopParticle();
                // Exactly zero falls through to an immediate return, after particles were already
                // stopped.
                if (m_fDespawnDelay > 0f) {
                    this.PoolOwner.Despawn(gameObject, m_fDespawnDelay);
                }
                else {
                    this.PoolOwner.Despawn(gameObject);
                }
            }
            // Runs after the despawn request, so with a delay the parent is reset while the effect
            // is still fading.
            if (this.PoolOwner is SpawnPool && m_bDespawnResetParent) {
                ((SpawnPool)this.PoolOwner).ResetParent(gameObject);
            }
        }
        else {
            // Without a pool owner the object cannot be reused and is destroyed.
            Destroy(gameObject);
        }
    }
    //--------------------------------------------------------------------------
    public virtual void DespawnAfter(float fSeconds) {
        StartCoroutine(DespawnAfterProcess(fSeconds));
    }
    //--------------------------------------------------------------------------
    public IEnumerator DespawnAfterProcess(float fSeconds) {
        // Particles stop now and despawn follows fSeconds later; Despawn runs without force, so
        // m_fDespawnDelay is added to this wait.
        StopParticle();
        yield return new WaitForSeconds(fSeconds);
        Despawn();
    }
    //--------------------------------------------------------------------------
    protected void InitParticles() {
        // Clears at once and plays one scheduled step later, so the cleared state takes effect
        // before emission restarts.
        ClearParticle();
        // IMPORTANT: reset on next frame, to ensure all particle systems really cleared
        Scheduler.Execute(PlayParticle, null);
    }
    //--------------------------------------------------------------------------
    // Cuando el objeto aparece...
    public virtual void OnSpawn() {
        // A reused object must not keep a pending end-of-life despawn from its last use.
        m_bWaitingEndLife = false;
    }
    //--------------------------------------------------------------------------
    // Cuando el objeto se retira...
    public virtual void OnDespawn() {
        m_bWaitingEndLife = false;
    }
    //--------------------------------------------------------------------------
    public virtual void OnDespawnIn(float fTime) {
    }
    //--------------------------------------------------------------------------
    public IPool PoolOwner {
        get {
            return m_pool;
        }
        set {
            m_pool = value;
        }
    }
    //--------------------------------------------------------------------------
    protected virtual bool IsAlive() {
        // Dead as soon as any one non-null system stops being alive. This reads the field
        // directly, so GetParticles must have filled it first or this throws.
        for (int i = 0; i < m_vParticles.Length; i++) {
            if (m_vParticles[i] != null) {
                if (!m_vParticles[i].IsAlive(false)) {
                    return false;
                }
            }
        }
        return true;
    }
    //--------------------------------------------------------------------------
    protected ParticleSystem[] GetParticles() {
        if (m_vParticles == null) {
            // Includes inactive children, so systems enabled later are still stopped and played.
            // The result is cached on first call and never refreshed.
            m_vParticles = gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }
        return m_vParticles;
    }
    //--------------------------------------------------------------------------
    protected void ClearParticle() {
        StopParticle(true);
    }
    //--------------------------------------------------------------------------
    protected void PlayParticle() {
        ParticleSystem pParticle = null;
        for (int i = 0; i < GetParticles().Length; i++) {
            pParticle = GetParticles()[i];
            if (pParticle != null) {
                pParticle.Play(true);
                // ~ Note: actually equivalent to previous call, but to be sure i let this call because activate emission might not be supported in future unity versions
                pParticle.enableEmission = true;
            }
        }
    }
    //--------------------------------------------------------------------------
    protected void StopParticle(bool bClear = false) {
        ParticleSystem pParticle = null;
        for (int i = 0; i < GetParticles().Length; i++) {
            pParticle = GetParticles()[i];
            if (pParticle != null) {
                if (bClear) {
                    // Clear and Stop pass false, so each system is handled alone; children are
                    // reached because the cached array already holds them.
                    pParticle.Clear(false);
                }
                pParticle.Stop(false);
                // ~ Note: actually equivalent to previous call, but to be sure i let this call because activate emission might not be supported in future unity versions
                pParticle.enableEmission = false;
            }
        }
    }
}
