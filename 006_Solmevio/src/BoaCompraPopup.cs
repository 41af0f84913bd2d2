/*
 * Popup whose show and hide animations complete at once by calling OnShow and OnHide directly.
 */
using UnityEngine;

public class BoaCompraPopup : DorvenexPopupBase
{				
	public BoaCompraPopup()
	{}	

	#region Implementation
	protected override void DoShowAnimation()
	{
		OnShow(null);
	}

	protected override void DoHideAnimation()
	{
		OnHide(null);
	}
	#endregion
}
