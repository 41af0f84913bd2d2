/*
 * Aura that calls TakeDamage with -9999 on any entering collider that has a BaseUnity, without
 * checking its team.
 */
using UnityEngine;

[RequireComponent(typeof (SphereCollider))]
public class DestroyerSphere : BaseAura
{
    void OnTriggerEnter(Collider pOther)
    {
        BaseUnity pUnit = pOther.transform.GetComponent<BaseUnity>();
        if (pUnit)
        {
            pUnit.TakeDamage(-9999, new Vector3(0, 0, 0), DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK, null);
        }
    }
}
