using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A component whose references to its parts can be filled by scanning its children.
/// ScanFieldReferences fills its own empty GameObject and component fields with the children
/// named after them; ScanFieldReferencesInverse fills the empty fields of the scannable children
/// with this object's components. The hooks are called at the start of a scan and for every child.
/// </summary>
public interface IAutoReference
{
    /// <summary>
    /// Called at the beginning of referencing scan.
    /// </summary>
    /// <param name="bInverse">If TRUE: Scan for an association of source object (i.e. : on ourself) and linked objects (i.e. : in child).</param>
    void EditorOnScanStart( bool bInverse );

    /// <summary>
    /// Called for every child in referencing scan.
    /// </summary>
    /// <param name="bInverse">If TRUE: Scan for an association of source object (i.e. : on ourself) and linked objects (i.e. : in child).</param>
    void EditorOnScan( bool bInverse );

    GameObject gameObject
    {
        get;
    }

    string name
    {
        get;
    }

    /// <summary>
    /// Fills each GameObject or component field (public or serialized) with the child whose name
    /// is the field's name, with or without its "m_" prefix (any case). With bOverwrite, fields
    /// already set are filled again.
    /// </summary>
    void ScanFieldReferences( bool bOverwrite )
    {
        EditorOnScanStart( false );
        Transform[] vChildren = gameObject.GetComponentsInChildren<Transform>( true );
        foreach ( FieldInfo field in GetReferenceFields( GetType() ) )
        {
            if ( !bOverwrite && !IsEmpty( field.GetValue( this ) ) )
            {
                continue;
            }
            string sName = field.Name.StartsWith( "m_" ) ? field.Name.Substring( 2 ) : field.Name;
            foreach ( Transform tChild in vChildren )
            {
                if ( tChild == gameObject.transform )
                {
                    continue;
                }
                if ( string.Equals( tChild.name, field.Name, StringComparison.OrdinalIgnoreCase ) || string.Equals( tChild.name, sName, StringComparison.OrdinalIgnoreCase ) )
                {
                    object pValue = field.FieldType == typeof( GameObject ) ? (object)tChild.gameObject : tChild.GetComponent( field.FieldType );
                    if ( !IsEmpty( pValue ) )
                    {
                        field.SetValue( this, pValue );
                        break;
                    }
                }
            }
        }
        foreach ( Transform tChild in vChildren )
        {
            if ( tChild != gameObject.transform )
            {
                EditorOnScan( false );
            }
        }
    }

    /// <summary>
    /// Fills the empty GameObject and component fields of the scannable children (IAutoReference)
    /// with this object's GameObject or its component of the field's type.
    /// </summary>
    void ScanFieldReferencesInverse()
    {
        EditorOnScanStart( true );
        foreach ( Component pChild in gameObject.GetComponentsInChildren( typeof( IAutoReference ), true ) )
        {
            if ( pChild.gameObject == gameObject )
            {
                continue;
            }
            foreach ( FieldInfo field in GetReferenceFields( pChild.GetType() ) )
            {
                if ( !IsEmpty( field.GetValue( pChild ) ) )
                {
                    continue;
                }
                object pValue = field.FieldType == typeof( GameObject ) ? (object)gameObject : gameObject.GetComponent( field.FieldType );
                if ( !IsEmpty( pValue ) )
                {
                    field.SetValue( pChild, pValue );
                }
            }
            EditorOnScan( true );
        }
    }

    /// <summary>
    /// Instance fields, public or serialized, of GameObject or component type.
    /// </summary>
    private static FieldInfo[] GetReferenceFields( Type type )
    {
        System.Collections.Generic.List<FieldInfo> vFields = new System.Collections.Generic.List<FieldInfo>();
        for ( Type t = type; t != null && t != typeof( MonoBehaviour ); t = t.BaseType )
        {
            foreach ( FieldInfo field in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
            {
                bool bSerialized = field.IsPublic || field.IsDefined( typeof( SerializeField ), true );
                bool bReference = field.FieldType == typeof( GameObject ) || typeof( Component ).IsAssignableFrom( field.FieldType );
                if ( bSerialized && bReference )
                {
                    vFields.Add( field );
                }
            }
        }
        return vFields.ToArray();
    }

    /// <summary>
    /// Null, or a destroyed engine object.
    /// </summary>
    private static bool IsEmpty( object pValue )
    {
        if ( pValue == null )
        {
            return true;
        }
        UnityEngine.Object pObject = pValue as UnityEngine.Object;
        return !ReferenceEquals( pObject, null ) && pObject == null;
    }
}
