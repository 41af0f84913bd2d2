/// <summary>
/// A building that stores resources and shows how full it is (CapacityChangeBehaviour).
/// </summary>
public interface ICapacityBuilding
{
	/// <summary>
	/// The stored amount as a fraction of the capacity, from 0 to 1.
	/// </summary>
	float GetFilledAmount();

	bool IsFilllEnabled();

	RESOURCE_TYPE GetResourcesType();
}
