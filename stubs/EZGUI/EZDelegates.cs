// Stand-in for the EZ GUI asset (Above & Beyond Software): the delegate types the controls call.

/// <summary>
/// Called with each input event of a control.
/// </summary>
public delegate void EZInputDelegate( ref POINTER_INFO ptr );

/// <summary>
/// Called when a control's value changes (slider, text field, scroll list).
/// </summary>
public delegate void EZValueChangedDelegate( IUIObject obj );

/// <summary>
/// Called when a text field's text is committed from the keyboard.
/// </summary>
public delegate void EZKeyboardCommitDelegate( IKeyFocusable control );
