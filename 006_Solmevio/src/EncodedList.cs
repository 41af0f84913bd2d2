using System.Collections.Generic;

/// <summary>
/// The list type of the game's protected collections (the buildings by type, the towers, the
/// upgrading buildings). It holds object references, which have nothing to mask, so it is a plain
/// List&lt;T&gt;.
/// </summary>
public class EncodedList<T> : List<T>
{
	public EncodedList() { }
}
