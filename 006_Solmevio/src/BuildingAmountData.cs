/// <summary>
/// Pairs a building type with a count, which is stored as EncodedInt, converts implicitly to and
/// from int, and defaults to zero.
/// </summary>
public class BuildingAmountData
{
    protected BUILDING_TYPE m_eBuildingType;
    protected EncodedInt m_iAmount;

    public BuildingAmountData(BUILDING_TYPE eBuildingType, int iAmount = 0)
	{
        m_eBuildingType = eBuildingType;
        m_iAmount = iAmount;
    }

    public void SetBuildingType(BUILDING_TYPE eBuildingType)
    {
        m_eBuildingType = eBuildingType;
    }

    public BUILDING_TYPE GetBuildingType()
    {
        return m_eBuildingType;
    }

    public void SetAmount(int iAmount)
    {
        m_iAmount = iAmount;
    }

    public int GetAmount()
    {
        return m_iAmount;
    }
}
