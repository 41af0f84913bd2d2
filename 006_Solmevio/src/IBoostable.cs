/// <summary>
/// Something whose production can be sped up for a while by a boost factor (resource collectors,
/// heroes).
/// </summary>
public interface IBoostable
{
	void SetBoostFactor( float fFactor, long iDuration );

	void CancelBoost();

	long GetBoostRemainingTime();

	bool HasBoost();

	float GetBoostFactor();
}
