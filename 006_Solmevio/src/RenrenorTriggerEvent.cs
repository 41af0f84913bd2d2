using System;

/// <summary>
/// One subscription to a RenrenorTriggerManager event: the delegate to call, the params of the
/// trigger being executed, how many calls are left and whether it was cancelled. The manager
/// removes it after its last call or once a handler cancels it.
/// </summary>
public class RenrenorTriggerEvent
{
	#region Members

	protected RenrenorTriggerManager.EVENT m_eEventType;
	protected Action<RenrenorTriggerEvent> m_delEvent;
	protected object[] m_vParams;

	/// <summary>
	/// Calls left before the subscription ends; 0 or less means it has no limit.
	/// </summary>
	protected int m_iRemainingCalls;
	protected bool m_bCancelled;

	#endregion

	public RenrenorTriggerEvent(RenrenorTriggerManager.EVENT eEventType, Action<RenrenorTriggerEvent> del)
	{
		m_eEventType = eEventType;
		m_delEvent = del;
		m_vParams = new object[0];
		m_iRemainingCalls = 0;
		m_bCancelled = false;
	}

	#region Execution

	/// <summary>
	/// Keeps the trigger's params for the handler (they stay readable after the call), counts the
	/// call and runs the delegate. A cancelled event runs no more.
	/// </summary>
	public void Execute(object[] vParams)
	{
		if (m_bCancelled)
		{
			return;
		}

		m_vParams = vParams ?? new object[0];

		if (m_iRemainingCalls > 0)
		{
			m_iRemainingCalls--;
		}

		if (m_delEvent != null)
		{
			m_delEvent(this);
		}
	}

	/// <summary>
	/// Stops this subscription: the manager drops it after the current call.
	/// </summary>
	public void Cancel()
	{
		m_bCancelled = true;
	}

	public bool IsCancelled()
	{
		return m_bCancelled;
	}

	/// <summary>
	/// iCalls is how many more calls the subscription takes; 0 means no limit.
	/// </summary>
	public void SetRemainingCalls(int iCalls)
	{
		m_iRemainingCalls = iCalls;
	}

	/// <summary>
	/// True when the next call is the last one the subscription takes.
	/// </summary>
	public bool IsLastCall()
	{
		return m_iRemainingCalls == 1;
	}

	#endregion

	#region Identity

	public RenrenorTriggerManager.EVENT GetEventType()
	{
		return m_eEventType;
	}

	/// <summary>
	/// The owner is the object whose method the delegate calls.
	/// </summary>
	public bool IsSameOwner(object pOwner)
	{
		return m_delEvent != null && ReferenceEquals(m_delEvent.Target, pOwner);
	}

	public bool IsSameDelegate(Action<RenrenorTriggerEvent> del)
	{
		return m_delEvent != null && m_delEvent.Equals(del);
	}

	#endregion

	#region Params

	/// <summary>
	/// The params of the trigger being executed (never null).
	/// </summary>
	public object[] GetParams()
	{
		return m_vParams;
	}

	/// <summary>
	/// True when the param at iIndex exists and is a T.
	/// </summary>
	public bool HasParam<T>(int iIndex = 0)
	{
		return iIndex >= 0 && iIndex < m_vParams.Length && m_vParams[iIndex] is T;
	}

	/// <summary>
	/// The param at iIndex as a T, or default(T) when it is missing or of another type.
	/// </summary>
	public T GetParam<T>(int iIndex = 0)
	{
		if (HasParam<T>(iIndex))
		{
			return (T)m_vParams[iIndex];
		}
		return default(T);
	}

	#endregion
}
