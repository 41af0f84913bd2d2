/*
 * Three GUI buttons exercise FileManager. Load logs the file's contents when LoadFile returns
 * non-null. Save writes BigString and logs whether SaveFile reported success. Date does nothing.
 * The buttons stack in 50-pixel rows from y=150.
 */
using UnityEngine;

public class TestLoadFile : MonoBehaviour {

	public string  BigString = "Olá este é uma string gigante somente para exemplo. esqueci o site do blablabla generator e o outo pra samples de texto.. estou digitando qq coisa para teste apenas";
	int iss = 0;

	void OnGUI()
	{
		int iTemp = 0;

		if(GUI.Button(new Rect(0, (iTemp++)*50 + 150, 150, 50), "Load"))
		{
			string str = FileManager.LoadFile("c:/FUCK.xml");
			if(str != null)
			{
				Debug.Log("AEEEE!");
				Debug.Log(str);
			}
		}

		if(GUI.Button(new Rect(0, (iTemp++)*50 + 150, 150, 50), "Save"))
		{
			bool bSaved = FileManager.SaveFile("c:/FUCK.xml", BigString);
			
			if(bSaved)
			{
				Debug.Log("AEEEE! salvou");
			}
			else
			{
				Debug.Log("fuck... nao salvou");
			}
		}

		if(GUI.Button(new Rect(0, (iTemp++)*50 + 150, 150, 50), "Date"))
		{
		}
	}
}
