/*
 * Applies the shared army production logic to one defender factory. DoProcessTask binds the
 * factory, adds it to the controller's factory list and runs ProcessTasks, with capacity and used
 * space read from that factory's stock.
 */
using UnityEngine;
public class DefensorsArmyProductionController : ArmyProductionController
{
    protected DefensorFactory m_pDefensorFactory;
    public DefensorsArmyProductionController()
    {
        
    }

    public void SetDefensorFactory(DefensorFactory pDefensorFactory)
    {
        m_pDefensorFactory = pDefensorFactory;
    }

    public void DoProcessTask(DefensorFactory pDefensorFactory)
    {
        SetDefensorFactory(pDefensorFactory);
        m_lFactory.Add(m_pDefensorFactory);
        ProcessTasks();
    }

    /// <summary>
    /// Both overrides dereference m_pDefensorFactory, so they only work after DoProcessTask or
    /// SetDefensorFactory.
    /// </summary>
    protected override int GetMaxCreateCapacity()
    {
        return m_pDefensorFactory.GetContentCapacity();
    }

    protected override int GetTotalSpace()
    {
        return m_pDefensorFactory.GetAvailableArmyData().GetTotalSpace();
    }
}
