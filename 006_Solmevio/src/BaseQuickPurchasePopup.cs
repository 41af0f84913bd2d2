/*
 * Base for popups where the player spends cash to finish something at once. Subclasses set the
 * needed cash and price and raise m_bSuccessPurchase. This base handles button colouring, the
 * slide-and-scale show and hide animations, and the callbacks run when the popup sleeps. Register
 * callbacks with SetOnSuccessPurchase or SetOnSleepDelegate before the popup sleeps. Each callback
 * fires at most once, because OnSleep nulls it and then Clear resets all shared state for the next
 * use.
 */
using UnityEngine;

public abstract class BaseQuickPurchasePopup : DorvenexPopupBase
{
	[SerializeField]	protected SpriteText		m_labelTitle;
	[SerializeField]	protected SpriteText		m_labelDescriptionUpper;
	[SerializeField]	protected SpriteText		m_labelDescriptionBottom;
	
	[SerializeField]	protected UIButton			m_buttonConfirm;
	[SerializeField]	protected UIButton			m_buttonCancel;
	[SerializeField]	protected UIButton			m_btnBuyButton;
	[SerializeField]	protected SpriteText		m_lblPrice;
	[SerializeField]	protected UIContainer[]		m_vContainers;
	
	protected 	int		m_iCashAmount;
	protected 	bool	m_bSuccessPurchase;
	protected 	CommonDefs.SimpleCommand	m_delOnSuccessPurchase;
	protected 	CommonDefs.SimpleCommand m_delOnSleep;
	

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		// Buttons that already carry a style name keep their own look; only unstyled buttons get
		// the default green or red colours.
		if( m_buttonConfirm != null && !m_buttonConfirm.HasStyleName() )
		{
			m_buttonConfirm.SetHorizontalGradientColor( Defs.GUI_BUTTON_GREEN_TOP, Defs.GUI_BUTTON_GREEN_BOT );
		}
		if( m_buttonCancel != null && !m_buttonCancel.HasStyleName() )
		{
			m_buttonCancel.SetColor(Defs.GUI_BUTTON_RED);
		}
		if( m_btnBuyButton != null && !m_btnBuyButton.HasStyleName() )
		{
			m_btnBuyButton.SetHorizontalGradientColor( Defs.GUI_BUTTON_GREEN_TOP, Defs.GUI_BUTTON_GREEN_BOT );
		}
	}
		
	/// <summary>
	/// Does the show animation.
	/// Do some custon animation
	/// </summary>
	protected override void DoShowAnimation ()
	{
		Vector3 vBasePos = this.transform.localPosition;
		// Starts near zero scale. The scale animation has duration 0, so it jumps to full size
		// after GetDefaultAnimDelay, while the position eases down 10 units into vBasePos and
		// calls OnShow when done.
		this.transform.localScale = CommonDefs.Vector3AlmostZero;
		
		AnimatePosition.Do( this.gameObject, EZAnimation.ANIM_MODE.To, vBasePos + new Vector3(0.0f, 10.0f), vBasePos, EZAnimation.backOut, GetShowAnimDur(), 0, null, OnShow);
		AnimateScale.Do( this.gameObject, EZAnimation.ANIM_MODE.To, Vector3.zero, Vector3.one, EZAnimation.linear, 0.0f, GetDefaultAnimDelay(), null, null);
	}
	
	/// <summary>
	/// Does the hide animation.
	/// </summary>
	protected override void DoHideAnimation()
	{
		// The hide animation runs through Scheduler.Execute rather than directly. The start
		// position is read when the delegate runs.
		Scheduler.Execute( delegate()
		{
			_DoHideAnimation(); 
		});	
	}
	
	/// <summary>
	/// Do the real hide animation
	/// </summary>
	private void	_DoHideAnimation()
	{
		Vector3 vBasePos = this.transform.localPosition;
		// Mirrors the show animation. It eases up 10 units and calls OnHide at the end, and the
		// scale snaps to zero after the default delay.
		AnimatePosition.Do( this.gameObject, EZAnimation.ANIM_MODE.To, vBasePos, vBasePos + new Vector3(0.0f, 10.0f), EZAnimation.backIn, GetHideAnimDur(), 0, null, OnHide);
	
		AnimateScale.Do( this.gameObject, EZAnimation.ANIM_MODE.To, Vector3.one, Vector3.zero, EZAnimation.linear, 0, GetDefaultAnimDelay(), null, null);
	}
	
	/// <summary>
	/// Called when is waken the poppup
	/// </summary>
	protected override void OnWake ()
	{
		base.OnWake ();
	}
	
	/// <summary>
	/// Afters the wake.
	/// </summary>
	protected override void AfterWake ()
	{
		base.AfterWake ();
	}
	
	/// <summary>
	/// Closed the specified popup.
	/// </summary>
	protected override void OnClose ()
	{
		base.OnClose ();	
	}
	
	/// <summary>
	/// Raises the sleep event.
	/// </summary>
	protected override void OnSleep ()
	{
		base.OnSleep ();
	
		// The success callback runs only if a subclass marked the purchase as successful. It fires
		// before the sleep callback and is nulled so it cannot fire twice.
		if( m_bSuccessPurchase && m_delOnSuccessPurchase != null)
		{
			m_delOnSuccessPurchase();
			m_delOnSuccessPurchase = null;
		}
		
		if( m_delOnSleep != null )
		{
			m_delOnSleep();
			m_delOnSleep = null;
		}
		
		// Clear runs after both callbacks. It resets the cash, the flag and both delegates, so a
		// reused popup starts from a blank state.
		Clear();
	}

	// Sets OnSleep
	public void	SetOnSleepDelegate( CommonDefs.SimpleCommand del )
	{
		m_delOnSleep = del;
	}

	public void SetOnSuccessPurchase( CommonDefs.SimpleCommand del )
	{
		m_delOnSuccessPurchase = del;
	}
	
	protected virtual void	Clear()
	{
		m_iCashAmount = 0;
		m_bSuccessPurchase = false;
		m_delOnSuccessPurchase = null;
		m_delOnSleep = null;
	}
	
	protected virtual void	SetNeededCash( int iCash )
	{
		m_iCashAmount = iCash;
	}
	
	protected void	UpdateContainers()
	{
		// m_vContainers itself must be assigned. Null entries are skipped.
		for( int i = 0; i < m_vContainers.Length; ++i )
		{
			if( m_vContainers[i] != null )
			{
				m_vContainers[i].UpdatePosition();
			}
		}
	}
	
	/// <summary>
	/// Goes to shopping with the currently nedded cash for the building..
	/// </summary>
	protected	void	GoToShopping()
	{
		// Uses the amount stored by SetNeededCash, so SetNeededCash should have been called first.
		DorvenexUtility.ShowConfirmGoToShopping( m_iCashAmount );
		EventsHelper.OnEnterShop( "From Not Enough Gems" );		
	}
	
	protected	void	SetPrice( int iPrice )
	{
		// Negative prices are clamped, so -5 is shown as 0.
		if( iPrice < 0 ) iPrice = 0;
		m_lblPrice.Text = UtilityScript.ThousandFormat( iPrice, false );
	}
}
