namespace DropSystem
{
	/// <summary>
	/// Content provider abstraction: makes an instance of the content that goes in a drop.
	/// </summary>
	/// <typeparam name="T">The drop's content type</typeparam>
	public interface IContentProvider<T> : Dorvenex.IFactory<T>
	{
	}
}
