/*
 * Abstract attack behaviour for a tower. Init and Deinit set and clear an initialised flag, and
 * the update and in-range hooks do nothing by default. Damage defaults to the owner's current
 * attack damage, with no damage type.
 */
using com.ootii.Messages;

public abstract class TowerAttackBehaviour : BaseTowerBehaviour
{
    protected bool m_bInitied;

    protected TowerAttackBehaviour()
    {
        
    }

    public virtual void Init()
    {
        m_bInitied = true;
    }

    public virtual void Deinit()
    {
        m_bInitied = false;
    }

    public virtual DamageType GetDamageType()
    {
        return DamageType.NONE;
    }

    public virtual void OnTowerUpdate(BuildingState eBuildingState)
    {

    }

    public virtual void OnEnemyStayInTowerAttackRange(BaseUnity pEnemy)
    {

    }

    public virtual float CalculateDamage()
    {
        return m_pOwner.GetCurrentAttackDamage();
    }
}
