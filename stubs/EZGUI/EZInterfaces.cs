// Stand-in for the EZ GUI asset (Above & Beyond Software): the interfaces of its controls.
using UnityEngine;

/// <summary>
/// Something that carries game data and can be dragged and dropped.
/// </summary>
public interface IEZDragDrop
{
	object Data
	{
		get;
		set;
	}

	GameObject gameObject
	{
		get;
	}
}

/// <summary>
/// A control that takes input.
/// </summary>
public interface IUIObject : IEZDragDrop
{
	Transform transform
	{
		get;
	}

	bool controlIsEnabled
	{
		get;
		set;
	}

	void OnInput( ref POINTER_INFO ptr );
}

/// <summary>
/// An item of a UIScrollList.
/// </summary>
public interface IUIListObject : IUIObject
{
	int Index
	{
		get;
		set;
	}

	UIScrollList GetScrollList();

	void SetList( UIScrollList list );
}

/// <summary>
/// A control a container can clip and hide.
/// </summary>
public interface IControl
{
	Rect3D ClippingRect
	{
		get;
		set;
	}

	bool Clipped
	{
		get;
		set;
	}

	void Hide( bool tf );
}

/// <summary>
/// A control with a cached transform.
/// </summary>
public interface IEZControl
{
	Transform GetTransform();
}

/// <summary>
/// A control that takes text from the keyboard.
/// </summary>
public interface IKeyFocusable
{
	/// <summary>
	/// The text being edited.
	/// </summary>
	string Content
	{
		get;
	}

	/// <summary>
	/// Takes the keyboard's text; returns the text actually kept (after the length limit and the
	/// validation delegate) and moves the insertion point.
	/// </summary>
	string SetInputText( string inputText, ref int insertion );

	/// <summary>
	/// Ends the editing: the commit delegates are called.
	/// </summary>
	void Commit();
}
