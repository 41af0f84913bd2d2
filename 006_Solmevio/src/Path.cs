/// <summary>
/// the state the path is in.
/// </summary>
public enum PathState
{
	/// <summary>Path has been created</summary>
	Created,

	/// <summary>Path has been put in the queue</summary>
	PathQueue,
	
	/// <summary>Path is calculating</summary>
	Processing,

	/// <summary>Path has been calculated</summary>
	ReturnQueue,

	/// <summary>
	/// Path is hanging around waiting for it's callback to get called.
	/// </summary>
	Returned,
}

/// <summary>
/// specefies how complete a given path is.
/// </summary>
public enum PathCompleteState
{
	/// <summary>
	/// the path has not yet been calculated or is still being calculated
	/// </summary>
	NotCalculated,
	
	/// <summary>
	/// there was an error calculating the path
	/// </summary>
	Error,

	/// <summary>
	/// the path was calculated and a complete route was found
	/// </summary>
	Complete,

	/// <summary>
	/// the path was calculated but a complete route was not found instead a partial route reaching the closest possible node to the target was returned
	/// </summary>
	Partial,
}

/// <summary>
/// OnlyErrors logs only failed paths, and None disables path logging.
/// </summary>
public enum PathLog {
	None,
	Normal,
	Heavy,
	InGame,
	OnlyErrors
}
