using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the sprite styles of the game by name. One instance; like UIPopupManager it makes itself
/// on first use (with no styles, so every lookup gives null until styles are added).
/// </summary>
public class SpriteStyleManager : MonoBehaviour
{
	private static SpriteStyleManager m_pInstance = null;

	[SerializeField]
	protected SpriteStyle[] m_vStyles = new SpriteStyle[0];

	protected Dictionary<string, SpriteStyle> m_dStyles = null;

	#region Instance
	public static SpriteStyleManager GetInstance()
	{
		if ( m_pInstance == null )
		{
			m_pInstance = (SpriteStyleManager)FindObjectOfType( typeof( SpriteStyleManager ) );
			if ( m_pInstance == null )
			{
				GameObject go = new GameObject( "SpriteStyleManager" );
				m_pInstance = go.AddComponent<SpriteStyleManager>();
			}
		}
		return m_pInstance;
	}

	public static bool HasInstance()
	{
		return m_pInstance != null;
	}

	protected void Awake()
	{
		if ( m_pInstance == null )
		{
			m_pInstance = this;
		}
	}

	protected void OnDestroy()
	{
		if ( m_pInstance == this )
		{
			m_pInstance = null;
		}
	}
	#endregion Instance

	/// <summary>
	/// The style of that name, or null.
	/// </summary>
	public SpriteStyle GetStyle( string sName )
	{
		if ( string.IsNullOrEmpty( sName ) )
		{
			return null;
		}
		if ( m_dStyles == null )
		{
			m_dStyles = new Dictionary<string, SpriteStyle>();
			for ( int i = 0; m_vStyles != null && i < m_vStyles.Length; i++ )
			{
				if ( m_vStyles[i] != null && !string.IsNullOrEmpty( m_vStyles[i].GetName() ) )
				{
					m_dStyles[m_vStyles[i].GetName()] = m_vStyles[i];
				}
			}
		}
		SpriteStyle pStyle;
		m_dStyles.TryGetValue( sName, out pStyle );
		return pStyle;
	}
}
