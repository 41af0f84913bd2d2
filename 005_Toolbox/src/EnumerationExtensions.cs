namespace Enums.Extensions
{
	/// <summary>
	/// Bit-flag helpers for enum values, called by name; the same helpers are extension methods
	/// of every enum value through the global Extensions class.
	/// </summary>
	public static class EnumerationExtensions
	{
		public static bool Has<T>(System.Enum type, T value)
		{
			return global::Extensions.Has(type, value);
		}

		public static T Remove<T>(System.Enum type, T value)
		{
			return global::Extensions.Remove(type, value);
		}
	}
}
