using UnityEngine;

/// <summary>
/// PlayerPrefs wrapper that scopes each key to the current player's id.
/// </summary>
public class RenrenorPrefs
{
    /// <summary>
    /// Creates the key.
    /// </summary>
    /// <returns>The key.</returns>
    /// <param name="key">Key.</param>
    public static string CreateKey( string key )
    {
        // Example: "tutorial" for player 42 becomes "tutorial_42"; a player instance with data
        // must exist first.
        return key + "_" + Player.GetInstance().GetData().GetId().ToString();
    }

    /// <summary>
    /// Determines if a key is created for the specified player.
    /// </summary>
    /// <returns><c>true</c> if this instance has key the specified key; otherwise, <c>false</c>.</returns>
    /// <param name="key">Key.</param>
    public static bool HasKey( string key )
    {
        key = CreateKey( key );
        return PlayerPrefs.HasKey( key );
    }    
    
    /// <summary>
    /// Sets the string.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="value">Value.</param>
    public static void SetString( string key, string value, bool bEncript = false )
    {
        // The encryption flag is not used, so values are stored as given.
        string valueToSave = value;

        key = CreateKey( key );
        PlayerPrefs.SetString( key, valueToSave );
    }
    
    /// <summary>
    /// Gets the string.
    /// </summary>
    /// <returns>The string.</returns>
    /// <param name="key">Key.</param>
    public static string GetString( string key, bool bEncripted = false )
    {
        key = CreateKey( key );
        // A missing key gives PlayerPrefs' default empty string.
        string value = PlayerPrefs.GetString( key );

        return value;
    }
}
