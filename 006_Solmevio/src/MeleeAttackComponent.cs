/*
 * The melee counterpart also applies the enemy's damage on each accepted hit. Effects turn on at
 * attack start and off at finish, when out of range and when the enemy dies.
 */
using UnityEngine;

public class MeleeAttackComponent : BaseAttack
{
	//Effect Melee
	public GameObject[] m_AttackEffect;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        SetAttackEffect(false);

        if (GetBaseEnemy() != null)
        {
            GetBaseEnemy().SetDieDelegate(OnUnityDie);
        }
    }

	public override void OnAnimAttack(int iCombo)
	{
		base.OnAnimAttack (iCombo);

		// Reached only after BaseAttack's time, target and IsInside checks pass.
		GetBaseEnemy().ApplyDamage();
		
		// Turns the effects off at once if the enemy's health is zero or less after the hit.
		if (GetBaseEnemy().GetHealth() <= 0)
		{
			SetAttackEffect(false);
		}
		
		GetBaseEnemy().PlaySound( ENEMIES_SOUND_LIST.MELEEATTACK );
	}
	
	public override void OnAnimStartAttack(int iCombo)
	{
		base.OnAnimStartAttack (iCombo);
		
		SetAttackEffect(true);
	}
	
	public override void OnAnimFinishtAttack (int iCombo)
	{
		base.OnAnimFinishtAttack (iCombo);
		
		SetAttackEffect(false);
	}
	
	public override void OnAttackOutOfRange ()
	{
		base.OnAttackOutOfRange ();
		
		SetAttackEffect(false);
	}
	
	protected void SetAttackEffect(bool bEnable)
	{
		if(m_AttackEffect != null)
		{
			for(int i=0;i<m_AttackEffect.Length;i++)
			{
                // Null entries are skipped.
                if (m_AttackEffect[i] != null)
				    m_AttackEffect[i].SetActive(bEnable);
			}
		}
	}
	
	protected void OnUnityDie(BaseUnity pUnity)
	{
		SetAttackEffect(false);
	}
}
