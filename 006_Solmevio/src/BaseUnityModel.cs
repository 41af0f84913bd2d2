using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class BaseUnityModel : MonoBehaviour
{
    [SerializeField]
    protected ParticlePoolObject[] m_vWeaponParticles;
    protected bool m_bAlwaysUpdateFx = false;

    protected virtual void Start()
    {
        InitWeaponFx();

    }

    // Update is called once per frame
    protected void Update()
    {
        if (m_bAlwaysUpdateFx == true)
        {
            UpdateWeaponFxScale();
        }
    }

    protected ParticlePoolObject[] GetWeaponParticles()
    {
        return m_vWeaponParticles;
    }

    protected void UpdateWeaponFxScale()
    {
        ParticlePoolObject[] vParticles = GetWeaponParticles();
        if (vParticles != null)
        {
            for (int i = 0; i < vParticles.Length; ++i)
            {
                ParticlePoolObject particle = vParticles[i];
                if (particle != null)
                {
                    float fNewSize = particle.GetTransform().lossyScale.x;
                    if (particle.GetSize() != fNewSize)
                    {
                        particle.SetSize(fNewSize);
                        if (particle.GetTransform().childCount > 0)
                        {
						    Transform pChile = particle.GetTransform().GetChild(0);
                            Vector3 pPos = pChile.localScale;
                            pPos.z = 1.0f / fNewSize;
                            pChile.localScale = pPos;
                        }
                    }
                }
            }
        }
    }

    public virtual void InitWeaponFx()
    {
        if (m_vWeaponParticles != null)
        {
            m_bAlwaysUpdateFx = false;
            for (int i = 0; i < m_vWeaponParticles.Length; ++i)
            {
                ParticlePoolObject particle = m_vWeaponParticles[i];
                if (particle != null)
                {
                    
                    Transform pParticleTransform = particle.GetTransform();
                    int iLayer = pParticleTransform.parent.gameObject.layer;
                    UtilityScript.ChangeLayersRecursively(pParticleTransform, iLayer);

                    string sName = LayerMask.LayerToName(iLayer);
                    if (sName == "GUI")
                    {
                        m_bAlwaysUpdateFx = true;
                    }
                }
            }
        }
    }
}
