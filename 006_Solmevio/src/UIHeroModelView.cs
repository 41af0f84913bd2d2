/*
 * Shows a pooled 3D hero model inside a UI view, lets the player spin it by dragging horizontally
 * and plays an animation on tap. SetHeroType releases the current model, then spawns one for the
 * new type, parents it under this object and plays a half-turn spin-in. The rotation input is
 * wired up once in Start. The cached transform from GetTransform is used by every rotation step.
 */
using UnityEngine;
using WebServiceHandling;

public class UIHeroModelView : AutoReferenceMonoBehaviour
{
    [SerializeField]
    protected AutoSpriteControlBase m_pHeroRotateInput;

    protected GameObject m_pModel;
    protected HeroType m_eHeroType;
    protected Transform m_tTransform;
    /// <summary>
    /// Captured once in Awake and restored on every SetHeroType, so each new hero starts its spin
    /// from the same facing even after the player has dragged it.
    /// </summary>
    protected Vector3 m_vInitialRotation;

    protected void Awake()
    {
        m_vInitialRotation = GetTransform().localEulerAngles;
    }

    protected void Start()
    {
        if(m_pHeroRotateInput != null)
        {
            m_pHeroRotateInput.AddInputDelegate(OnHeroInput);
        }
    }

    public void SetHeroType(HeroType eHero)
    {
        if(m_pModel != null)
        {
            // Looks up the pool by the stored m_eHeroType, the type the current model was spawned
            // for, not by the new eHero, so the model goes back to its own pool.
            var pPool = DorvenexUtility.GetHeroesGUIModelPool(m_eHeroType);
            if(pPool != null)
            {
                pPool.Despawn(m_pModel);
            }
            else
            {
                GameObject.Destroy(m_pModel);
            }
            m_pModel = null;
        }

        // For NONE the old model has already been released above; only the view is hidden.
        if(eHero == HeroType.NONE)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);

            var pPool = DorvenexUtility.GetHeroesGUIModelPool(eHero);
            if(pPool != null)
            {
                m_eHeroType = eHero;
                m_pModel = pPool.Spawn();
                if(m_pModel != null)
                {
                    Vector3 eFrom = m_vInitialRotation;
                    // Half a turn about Y, e.g. a start of (0, 10, 0) animates to (0, 190, 0) over
                    // 0.5 s with exponential ease-out.
                    Vector3 eTo = m_vInitialRotation + new Vector3(0.0f, 180.0f, 0.0f);

                    GetTransform().localEulerAngles = m_vInitialRotation;

                    var pTransform = m_pModel.transform;
                    // Local position, scale and rotation are reset after parenting so the model
                    // sits at the view's origin whatever state the pool left it in.
                    pTransform.parent = transform;
                    pTransform.localPosition = Vector3.zero;
                    pTransform.localScale = Vector3.one;
                    pTransform.localRotation = Quaternion.identity;

                    const float fDuration = 0.5f;
                    AnimateRotation.Do(gameObject, EZAnimation.ANIM_MODE.To, eFrom, eTo, EZAnimation.expOut, fDuration, 0.0f, null, null);
                    m_pModel.animation.CrossFadeQueued("Idle");

                    SingletonClass<UnitsSkinManager>.GetInstance().UpdateHeroSkin(eHero, m_pModel);
                }
            }
        }
    }

    protected void OnHeroInput(ref POINTER_INFO ptr)
    {
        if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            AnimateHeroOnTap();
        }

        if(ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
        {
            float fFactor = 0.7f;
            
            float fDeltaX = ptr.inputDelta.x;

            Vector3 eRot = GetTransform().eulerAngles;
            // Each unit of horizontal drag turns the view 0.7 degrees, e.g. a drag of +10 lowers
            // world Y by 7 degrees.
            eRot.y -= fDeltaX * fFactor;

            GetTransform().eulerAngles = eRot;
        }
    }

    public void AnimateHeroOnTap()
    {
        if(m_pModel != null)
        {
            var pAnimation = m_pModel.GetComponentInChildren<Animation>();
            if(pAnimation != null)
            {
                pAnimation.Play("FindMatchAnimation");
                pAnimation.PlayQueued("Find_Match");
            }
        }
    }

    public Transform GetTransform()
    {
        // Resolved on first use; Awake calls this before Start, so the cache is filled early.
        if(m_tTransform == null)
        {
            m_tTransform = base.transform;
        }
        return m_tTransform;
    }
}
