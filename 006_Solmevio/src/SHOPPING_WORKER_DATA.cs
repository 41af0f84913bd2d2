/// <summary>
/// The index of the worker packs among the Cash shopping items.
/// </summary>
public enum SHOPPING_WORKER_DATA
{
	Worker_4 = 9,
}
