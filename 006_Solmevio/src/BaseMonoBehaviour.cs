/*
 * Base component that caches its Transform and GameObject so subclasses avoid repeated engine
 * property reads. Awake fills both caches, and Initialize fills them again for callers that run
 * setup by hand. The getters also fill an empty cache on first use, so they work even before Awake
 * has run. Start calls the virtual Register hook, which does nothing unless a subclass overrides
 * it.
 */
using UnityEngine;

public class BaseMonoBehaviour : MonoBehaviour {
    protected Transform m_transform = null;
    protected GameObject m_gameObject = null;
    protected Animation m_animation = null;

    //==========================================================================
    public BaseMonoBehaviour() {
    }
    //--------------------------------------------------------------------------
    protected virtual void Awake() {
        this.m_transform = base.transform;
        this.m_gameObject = base.gameObject;
    }
    //--------------------------------------------------------------------------
    public virtual void Initialize() {
        this.m_transform = base.transform;
        this.m_gameObject = base.gameObject;
    }
    //--------------------------------------------------------------------------
    public virtual void Start() {
        this.Register();
    }
    //--------------------------------------------------------------------------
    public virtual void Register() {
    }
    //--------------------------------------------------------------------------
    public Transform GetTransform() {
        // Lazy fallback for calls that come before Awake or Initialize has filled the cache.
        if (this.m_transform == null) {
            this.m_transform = base.transform;
        }
        return this.m_transform;
    }
    //--------------------------------------------------------------------------
    public Vector3 GetPosition() {
        return this.GetTransform().position;
    }
    //--------------------------------------------------------------------------
    public virtual GameObject GetGameObject() {
        if (this.m_gameObject == null) {
            this.m_gameObject = base.gameObject;
        }
        return this.m_gameObject;
    }
    //--------------------------------------------------------------------------
    public virtual Animation GetAnimation() {
        if (this.m_animation == null) {
            // Reads the legacy Animation component. If the object has none, the cache stays null
            // and the lookup repeats on every call.
            this.m_animation = base.animation;
        }
        return this.m_animation;
    }
}
