using UnityEngine;

/// <summary>
/// The last crystal to run Start becomes Instance.
/// </summary>
public class BaseCrystal : BaseUnity {

	public static BaseCrystal Instance = null;
	
	// Use this for initialization
	public override void Start () {
		base.Start();
		
		Debug.Log("Crystal created!");
		
		// Set the crystal's singleton
		Instance = this;
	}
	
}
