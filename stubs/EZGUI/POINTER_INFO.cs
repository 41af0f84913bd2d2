// Stand-in for the EZ GUI asset (Above & Beyond Software): POINTER_INFO, what a control's input
// delegates get about a touch: the event, the control touched and where the finger is.
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		/// <summary>
		/// Nothing new since the last frame.
		/// </summary>
		NO_CHANGE,

		/// <summary>
		/// The finger went down on the control.
		/// </summary>
		PRESS,

		/// <summary>
		/// The finger moved while down.
		/// </summary>
		DRAG,

		/// <summary>
		/// The finger moved while down, after it left the drag threshold.
		/// </summary>
		DRAG_MOVE,

		/// <summary>
		/// The finger came up on the control after moving.
		/// </summary>
		RELEASE,

		/// <summary>
		/// The finger came up on the control: a tap.
		/// </summary>
		TAP,

		/// <summary>
		/// The finger came up off the control it pressed.
		/// </summary>
		RELEASE_OFF
	}

	public INPUT_EVENT evt;

	/// <summary>
	/// The control the touch is on.
	/// </summary>
	public IUIObject targetObj;

	/// <summary>
	/// Screen position now.
	/// </summary>
	public Vector3 devicePos;

	/// <summary>
	/// Screen position where the finger went down.
	/// </summary>
	public Vector3 origPos;

	/// <summary>
	/// Screen move since the last event.
	/// </summary>
	public Vector3 inputDelta;

	/// <summary>
	/// True while the touch may still end as a tap; a drag handler clears it.
	/// </summary>
	public bool isTap;
}
