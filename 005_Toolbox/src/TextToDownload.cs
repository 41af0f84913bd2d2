/*
 * Downloads text and stores it as the target value for code that reads it through the callback.
 * Without a callback it is not loadable, so AddToList rejects it. The text is applied and the
 * callback run only when a load completes while the object is still loadable.
 */
using UnityEngine;

public class TextToDownload : ObjectToDownloadBase
{
	protected string  m_sText = null;


	public TextToDownload(UtilityWWW.Callback callback, string sUrl)
	{
		m_Callback = callback;
		m_sUrl = sUrl;
	}
	
	public override object GetTarget()
	{
		return m_sText;
	}
	
	public override object GetWWWValue(WWW wwwObject)
	{
		return wwwObject.text;
	}
	
	public override bool IsLoadable()
	{
		return base.IsLoadable() && m_Callback != null;
	}
	
	public override void OnLoadDone(object obj)
	{
		base.OnLoadDone(obj);
		
		if (IsLoadable())
		{
			ApplyContentValue(obj);
			ExecuteCallback();
		}
	}

	public override void ApplyContentValue(object value)
	{
		if (IsValidValue(value))
		{
			m_sText = (string)value;
		}
    }
	
	public override bool IsValidValue(object value)
	{
		return value != null && value is string;
	}
}
