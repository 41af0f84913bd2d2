namespace DropSystem
{
	/// <summary>
	/// Drop (package) provider abstraction: makes an instance of the drop that carries a content.
	/// </summary>
	/// <typeparam name="T">The drop's content type</typeparam>
	public interface IDropProvider<T> : Dorvenex.IFactory<IDrop<T>>
	{
	}
}
