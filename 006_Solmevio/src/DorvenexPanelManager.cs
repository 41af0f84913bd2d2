/*
 * Manages menu panels held in a serialized array. Awake hides them, and Start runs the base
 * startup with the initial and default panels cleared, then brings in the configured initial menu.
 * FindPanelByName maps a MENU_TYPE name to an array slot, while CreatePanel can instead load a
 * panel prefab by name from Resources.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Description : 自製Panel管理器 此自製管理器主要加入了自動取得已建立之Panel功能
/// </summary>
public class DorvenexPanelManager : UIPanelManager 
{
    #region Variables
    private const string RESOURCES_PATH = "Prefabs/Menu/";
    public MENU_TYPE m_initialMenu = MENU_TYPE.None;

    [SerializeField]
    protected UIPanelBase[] m_vPanels;
    #endregion

    #region Dell Function
    public static DorvenexPanelManager GetInstance( )
    {
        // Searches the scene on every call and returns null when no manager exists.
        UnityEngine.Object pFound = GameObject.FindObjectOfType( typeof( DorvenexPanelManager ) );
        if( pFound is DorvenexPanelManager )
            return pFound as DorvenexPanelManager;
        return null;
    }

	protected override void Awake () 
    {
        base.Awake( );

        // For Sprite 接連呼叫會導致破圖
        for( int i=0; i<m_vPanels.Length; ++i )
        {
            if( m_vPanels[i] != null )
                m_vPanels[i].gameObject.SetActive( false );
        }
	}
    
    protected override IEnumerator Start () 
    {
		// Prevents the setup from running a second time once the base class has marked itself
		// started.
		if( m_started)
			yield break;
		// Child scanning and the initial and default panels are cleared before the base Start
		// runs. Afterwards, the only panel this method brings in is m_initialMenu, and only if it
		// is not None.
		m_scanChildOnStart = false;
		initialPanel = null;
        defaultPanel = null;
        yield return StartCoroutine(base.Start());

        if( m_initialMenu != MENU_TYPE.None )
            BringIn( m_initialMenu );
	}
    
    protected override UIPanelBase FindPanelByName( string sName )
    {
        MENU_TYPE eType = UtilityScript.ConvertEnum< MENU_TYPE >( sName );
        // Slots are offsets from ManagementMenu, so ManagementMenu maps to index 0 and
        // VisitingMenu to index 1; m_vPanels must hold the panels in that order. Any other value
        // returns null.
        switch( eType )
        {
            case MENU_TYPE.ManagementMenu:
                return m_vPanels[ (int)MENU_TYPE.ManagementMenu - (int)MENU_TYPE.ManagementMenu ];
            case MENU_TYPE.VisitingMenu:
                return m_vPanels[ (int)MENU_TYPE.VisitingMenu - (int)MENU_TYPE.ManagementMenu ];
        }

        return null;
    }

    public void BringIn( MENU_TYPE menu )
    {
        BringIn( menu.ToString( ) );
    }        

    protected virtual UIPanelBase CreatePanel( string sName )
    {
        UIPanelBase pNewPanel = null;
        // Loads the prefab from "Prefabs/Menu/" plus the given name. Returns null if the prefab is
        // missing or has no UIPanelBase component.
        GameObject gPrefab = (GameObject)Resources.Load( RESOURCES_PATH + sName, typeof( GameObject ) );        
        if( gPrefab != null && gPrefab.GetComponent< UIPanelBase >() != null )
            pNewPanel = ((GameObject)Instantiate( gPrefab )).GetComponent< UIPanelBase >();

        return pNewPanel;
    }  

    #endregion

    #region Enum TYPE
    public enum MENU_TYPE 
    {
        /// <summary>
        /// None is 0, so ManagementMenu is 1 and VisitingMenu is 2. FindPanelByName subtracts
        /// ManagementMenu to turn these into array slots.
        /// </summary>
        None = 0,
        ManagementMenu,
        VisitingMenu,
    }    
    #endregion
}
