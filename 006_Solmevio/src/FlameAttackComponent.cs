/*
 * Shows flame effects while an attack is active. They turn on at attack start and on a hit, and
 * off at finish, when out of range and when the owning enemy dies; that enemy's die delegate is
 * registered on Start.
 */
using UnityEngine;

public class FlameAttackComponent : BaseAttack
{
	//Effect Flame
	public GameObject[] m_AttackEffect;
	
    // Use this for initialization
    protected override void Start ()
	{
		base.Start();
		
		SetAttackEffect(false);
		
		if( m_pBaseEnemy != null )
		{
			// Uses the field filled by base.Start, so no delegate is set when no enemy component
			// was found.
			m_pBaseEnemy.SetDieDelegate(OnUnityDie);
		}
	}
	
	public override void OnAnimAttack (int iCombo)
	{
		base.OnAnimAttack (iCombo);
		
		SetAttackEffect(true);

		m_pBaseEnemy.PlaySound(ENEMIES_SOUND_LIST.MELEEATTACK);
	}
	
	public override void OnAnimStartAttack (int iCombo)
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
				m_AttackEffect[i].SetActive(bEnable);
			}
		}
	}
	
	protected void OnUnityDie(BaseUnity pUnity)
	{
		SetAttackEffect(false);
	}
}
