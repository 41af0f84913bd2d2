using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loading spinners shown over parts of the GUI while they wait for data. Each spinner is taken
/// from the "LoadingImagePool" (as ImageToDownload does), kept under a key (a name or the object
/// that asked for it), placed under a parent, and shown or hidden by key.
/// </summary>
public static class LoadingUtility
{
	private const string POOL_NAME = "LoadingImagePool";

	/// <summary>
	/// Spinner of each key.
	/// </summary>
	private static readonly Dictionary<object, GameObject> m_dSprites = new Dictionary<object, GameObject>();

	/// <summary>
	/// Keys whose spinner holds a UIManager input lock.
	/// </summary>
	private static readonly HashSet<object> m_hsLocks = new HashSet<object>();

	private static ManagedSpawnPool GetPool()
	{
		return PoolManager.Pools.GetPool<ManagedSpawnPool>( POOL_NAME );
	}

	/// <summary>
	/// Takes a spinner for the key (once) and places it hidden under tParent, at vLocalPosition
	/// or at the parent's origin.
	/// </summary>
	public static void InitSprite( object key, Transform tParent, Vector3? vLocalPosition = null )
	{
		if ( key == null )
		{
			return;
		}
		GameObject go;
		if ( !m_dSprites.TryGetValue( key, out go ) || go == null )
		{
			ManagedSpawnPool pPool = GetPool();
			if ( pPool == null )
			{
				Debug.LogWarning( "LoadingUtility: no " + POOL_NAME + " for " + key );
				return;
			}
			go = pPool.Spawn();
			if ( go == null )
			{
				return;
			}
			m_dSprites[key] = go;
		}
		go.transform.parent = tParent;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = vLocalPosition ?? Vector3.zero;
		go.SetActive( false );
	}

	/// <summary>
	/// Shows or hides the key's spinner. With bLockInput the UI takes no input while it shows;
	/// hiding it gives the lock back.
	/// </summary>
	public static void SetVisible( object key, bool isVisible, bool bLockInput = false )
	{
		if ( key == null )
		{
			return;
		}
		GameObject go;
		if ( m_dSprites.TryGetValue( key, out go ) && go != null )
		{
			go.SetActive( isVisible );
			if ( isVisible )
			{
				PackedSprite pSprite = go.GetComponent<PackedSprite>();
				if ( pSprite != null )
				{
					pSprite.PlayAnim( pSprite.defaultAnim );
				}
			}
		}

		if ( isVisible && bLockInput && !m_hsLocks.Contains( key ) )
		{
			m_hsLocks.Add( key );
			UIManager.instance.LockInput();
		}
		else if ( !isVisible && m_hsLocks.Remove( key ) && UIManager.Exists() )
		{
			UIManager.instance.UnlockInput();
		}
	}
}
