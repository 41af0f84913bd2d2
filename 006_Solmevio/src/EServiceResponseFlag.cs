/// <summary>
/// The "passed" value of a web service answer: 0 when the request failed, 1 when it passed.
/// </summary>
public enum EServiceResponseFlag
{
	Failure = 0,
	Success = 1,
}
