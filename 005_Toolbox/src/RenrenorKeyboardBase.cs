/*
 * Base for a text-entry keyboard of which one instance is installed statically. The static Open
 * and Close, and the lowercase properties, all act on that installed instance. Open calls Init and
 * then OpenIt. CloseIt marks the keyboard done and pushes its text into the bound input field and
 * commits it. Cancel first restores the original text and then closes.
 */
using UnityEngine;


public abstract class RenrenorKeyboardBase
{
    private static RenrenorKeyboardBase m_KeyboardInstance;

    protected bool m_bActive;
    protected bool m_bDone;
    protected bool m_bCancelled;
    protected string m_sOriginalText;
    protected string m_sText;

    protected bool m_bMultiline;
    protected bool m_bSecure;

    protected int m_iMaxLenght;

    protected IUIObject m_InputField;


    /// <summary>
    /// A new keyboard starts closed and done, so Done reads true before any Open. -1 matches the
    /// default max length Init takes.
    /// </summary>
    public RenrenorKeyboardBase()
    {
        this.m_bDone = true;
        this.m_bCancelled = false;
        this.m_bActive = false;

		this.m_iMaxLenght = -1;
    }//    public RenrenorKeyboardBase()

    public static void InstallKeyboard( RenrenorKeyboardBase keyboard )
    {
        m_KeyboardInstance = keyboard;
    }//    void InstallKeyboard()

    public static bool IsKeyboardInstaled()
    {
        return m_KeyboardInstance!=null;
    }//    static protected bool IsKeyboardInstaled()

    public bool Active
    {
        get
        {
            return m_bActive;
        }//    get
    }//    public bool active

	public bool Done
	{
		get
		{
			return m_bDone;
		}//    get
	}//    public bool bDone

	public bool Cancelled
	{
		get
		{
			return m_bCancelled;
		}//    get
	}//    public bool bCancelled

    public string OriginalText
    {
        get
        {
            return m_sOriginalText;
        }//    get
    }//    public string OriginalText

	public string Text
	{
		get
		{
			return m_sText;
		}//    get
		set
		{
			m_sText = value;
		}//    set
	}//    string Text

	/////
	public string text
	{
		// The lowercase properties read the installed instance rather than this object. They give
		// empty or false when no keyboard is installed.
		get
		{
            if (IsKeyboardInstaled())
            {
                return m_KeyboardInstance.Text;
            }//    if
            return string.Empty;
		}//    get
		set
		{
            if (IsKeyboardInstaled())
            {
                m_KeyboardInstance.Text = value;
            }//    if
		}//    set
	}//    string text

	/////
	public bool active
	{
		get
		{
            if (IsKeyboardInstaled())
            {
               return m_KeyboardInstance.Active;
            }//    if
            return false;
		}//    get
		set
		{
            if (IsKeyboardInstaled())
            {
            }//    if
		}//    set
	}//    public bool active

	/////
	public bool done
	{
		get
		{
            if (IsKeyboardInstaled())
            {
               return m_KeyboardInstance.Done;
            }//    if
            return false;
		}//    get
	}//    public bool done

	public bool wasCanceled
	{
		get
		{
            if (IsKeyboardInstaled())
            {
               return m_KeyboardInstance.Cancelled;
            }//    if
            return false;
		}//    get
	}//    public bool wasCanceled

    /// <summary>
    /// Returns null when nothing is installed. Only an inactive keyboard is initialised and opened;
    /// when one is already active, the new arguments are ignored and the same instance is returned.
    /// </summary>
    static public RenrenorKeyboardBase Open( string text, IUIObject inputField = null, int iMaxLenght = -1, bool multline = false, bool secure = false)
    {
        if( m_KeyboardInstance==null)
            return null;

        if (!m_KeyboardInstance.active)
        {
            m_KeyboardInstance.Init( text, inputField, iMaxLenght, multline, secure);
            m_KeyboardInstance.OpenIt();
        }//    if
        
        return m_KeyboardInstance;
    }//    void Open()
    
    static public void Close()
    {
        if( m_KeyboardInstance==null)
            return;

        m_KeyboardInstance.CloseIt();
    }//    void Close()

    public void Init( string text, IUIObject inputField, int iMaxLenght = -1, bool multline = false, bool secure = false)
    {
        // Text and OriginalText start equal; Cancel copies OriginalText back to discard edits.
        m_sText = text;
        m_sOriginalText = text;
        m_iMaxLenght = iMaxLenght;
        m_bMultiline = multline;
        m_bSecure = secure;
        m_InputField = inputField;
    }//    void Init()
    
    public virtual void OpenIt()
    {
        m_bActive = true;
        m_bCancelled = false;
        m_bDone = false;
    }//    virtual void OpenIt()

    public virtual void CloseIt()
    {
        m_bDone = true;
        m_bActive = false;

        // The text written back is this.text, the installed keyboard's text. m_InputField must
        // implement IKeyFocusable or the cast throws.
        if (m_InputField != null)
        {
            int iPosition = 0;
            ((IKeyFocusable)m_InputField).SetInputText(this.text, ref iPosition);
            ((IKeyFocusable)m_InputField).Commit();
        }//    if
    }//    virtual void CloseIt()
	
    public virtual void Cancel()
    {
        // Close is static and closes the installed keyboard. When that is this one, restoring the
        // text first means the input field receives and commits the original text rather than the
        // edited one.
        m_sText = this.m_sOriginalText;
        this.m_bCancelled = true;
        Close();
    }//    virtual void Cancel()
}//    public abstract class RenrenorKeyboardBase
