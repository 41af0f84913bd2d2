/*
 * Base for all battle calculators. Init stores the inspector and resets both current steal
 * percentages to their defaults. Subclasses fill the max-stealable caps and supply the
 * stolen-resource, medal, win and finish logic. GetMedalWon reads the medal from the inspector, so
 * Init must run before it.
 */
using UnityEngine;

public abstract class BaseBattleCalculator
{
    protected BattleInspector m_pBattleInspector;

	/// <summary>
	/// Caps are held as EncodedInt and convert implicitly to and from int in the getters and
	/// setters below.
	/// </summary>
	protected EncodedInt m_iMaxStealableThorium;
	protected EncodedInt m_iMaxStealableNano;
	protected EncodedInt m_iMaxStealableExperience;


	public virtual void Init(BattleInspector pBattleInspector, BaseBuilding[] vBuildings)
	{
	    m_pBattleInspector = pBattleInspector;
        // Resetting here means a percentage scaled by an earlier BattleCalculatorPvp.Init does not
        // carry into a battle whose calculator leaves it alone.
        Defs.BUILDINGS_CURRENT_STEAL_PERCENT_OIL = Defs.BUILDINGS_STEAL_PERCENT_OIL;
        Defs.BUILDINGS_CURRENT_STEAL_PERCENT_THORIUM = Defs.BUILDINGS_STEAL_PERCENT_THORIUM;
	}

	public abstract BattleInspector.StolenResource UpdateStolenResource(bool bApply);
    public MEDAL GetMedalWon()
    {
        return m_pBattleInspector.GetMedalAchieved();
    }

    public virtual void OnMedalEarned(MEDAL eMedal)
    {
    }

    public abstract MEDAL CalculateMedal();

    public int GetMaxStealableThorium()
    {
        return m_iMaxStealableThorium;
    }

    public int GetMaxStealableNano()
    {
        return m_iMaxStealableNano;
    }

    public int GetMaxStealableExperience()
    {
        return m_iMaxStealableExperience;
    }

    public void SetMaxStealableNano(int iMaxStealableNano)
    {
        m_iMaxStealableNano = iMaxStealableNano;
    }
    
    public void SetMaxStealableThorium(int iMaxStealableThorium)
    {
        m_iMaxStealableThorium = iMaxStealableThorium;
    }

    public abstract bool IsAttackerWin();
    public abstract bool IsBattleFinished();
}
