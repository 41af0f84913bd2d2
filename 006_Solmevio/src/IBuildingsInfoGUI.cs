/// <summary>
/// The screen that shows the buildings information kept by BuildingsInfoManager (the busy workers).
/// </summary>
public interface IBuildingsInfoGUI
{
	void OnChangeBusyWorker( int iOldValue, int iNewValue );
}
