using UnityEngine;
using System.Text.RegularExpressions; 

public class Alsaro_IABManager : MonoBehaviour {
	
	/// <summary>
	/// Extracts the float from the digits of the string.
	/// </summary>
	/// <returns>The float from string.</returns>
	/// <param name="sString">S string.</param>
	public float GetFloatFromString( string sString )
	{
		var strNumber = null as string;
		
		try
		{
			Regex r = new Regex("[^\\d]");
			
			strNumber = r.Replace( sString, string.Empty );
			
			Debug.Log(strNumber);
		}
		catch(System.ArgumentException)
		{			
		}
		
		// A string with no digits leaves an empty string here, and parsing it throws.
		float v = float.Parse(strNumber);
		
		Debug.Log(">>> FLOAT VALUE: "+v);
		
		v /= 100;
		
		return v;
	}
	
	/// <summary>
	/// Test buttons that drive one fixed product through query, purchase and consume.
	/// </summary>
	void OnGUI(){
		
		if( GUILayout.Button("Query Inventory") )
		{
			string[] skus = new string[]{"test_sword_91"};
			GoogleIAB.queryInventory(skus);
		}
		
		if(GUILayout.Button("Buy Product")){
			GoogleIAB.purchaseProduct("test_sword_91");
		}
		
		if(GUILayout.Button("Consume Product")){
			GoogleIAB.consumeProduct("test_sword_91");
		}
		
		// CONVERT LOCAL PRICE TO FLOAT
		if(GUILayout.Button("PARSE AOSMFOASFOOAMFO")){
			Debug.Log(">>>>>>"+GetFloatFromString("R$2.00"));
		}
	}
}
