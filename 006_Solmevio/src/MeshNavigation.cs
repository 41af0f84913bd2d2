/*
 * Debug overlay that survives scene loads and lets a tester search scene renderers by name, pick
 * one from a scrolling list, and rescale, show or hide it. Awake divides the screen resolution
 * into a grid of button rectangles. Column 0 holds the panel controls and column 1 holds the
 * actions for the picked renderer. ScanMeshes refills m_pModelList, and picking an entry doubles
 * its scale after restoring the previous pick's saved scale.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class MeshNavigation : MonoBehaviour {

	int BUTTON_WIDTH = 150;
	int BUTTON_HEIGHT = 50;
	public int WIDTH_MAX = 8;
	public int HEIGHT_MAX = 10;
	private Rect[,] Rects;
	private bool m_bShowUI = true;
	private bool m_bShowObjects = true;
	private List<Renderer> m_pModelList = new List<Renderer>();
	private string stringToEdit = string.Empty;
	public Vector2 scrollPosition = Vector2.zero;
	private Vector3 m_pOriginalSize;
	public Renderer m_pRenderer;

	void Awake()
	{
		DontDestroyOnLoad (this);
		
		// With WIDTH_MAX 8 and HEIGHT_MAX 10, a 1920x1080 screen gives buttons 240 by 108 pixels.
		BUTTON_WIDTH  = Screen.currentResolution.width  / WIDTH_MAX;
		BUTTON_HEIGHT = Screen.currentResolution.height / HEIGHT_MAX;
		
		Rects = new Rect[BUTTON_WIDTH,BUTTON_HEIGHT];
		for (int i = 0; i < BUTTON_WIDTH; i++) 
		{
			for (int j = 0; j < BUTTON_HEIGHT; j++) 
			{
				// The first index picks the row (y) and the second the column (x), so Rects[k,0]
				// is the k-th button down the left column.
				Rects[i,j] = new Rect(j*BUTTON_WIDTH, i*BUTTON_HEIGHT, BUTTON_WIDTH, BUTTON_HEIGHT);
			}
		}
	}

	void OnGUI()
	{
		int iCount = 0;
		if (GUI.Button (Rects[iCount++,0], m_bShowUI?"<<<":">>>")) 
		{
			m_bShowUI = !m_bShowUI;
		}

		if (!m_bShowUI)
			return;

		stringToEdit = GUI.TextField(Rects[iCount++,0], stringToEdit, 25);

		if (GUI.Button (Rects[iCount++,0], "ScanMeshes")) 
		{
			Renderer[] meshArray = FindObjectsOfType<MeshRenderer> ();
			Renderer[] meshArray1 = FindObjectsOfType<SkinnedMeshRenderer> ();
			List<Renderer> lstTemp = new List<Renderer>();
			lstTemp.AddRange(meshArray);
			lstTemp.AddRange(meshArray1);
			m_pModelList.Clear();
			foreach (var mesh in lstTemp) 
			{
				// Keeps renderers whose lower-cased name contains the typed text as entered and
				// whose shared material's shader name contains Diffuse; an empty field matches
				// every name.
				if(mesh.name.ToLower().Contains(stringToEdit) && mesh.sharedMaterial.shader.name.Contains("Diffuse"))
				{
					m_pModelList.Add(mesh);
				}
			}
		}

		if (GUI.Button (Rects[iCount++,0], "Show "+ (m_bShowObjects?"<<<":">>>"))) 
		{
			m_bShowObjects = !m_bShowObjects;
		}

		if (m_bShowObjects) 
		{
			scrollPosition = GUI.BeginScrollView(new Rect(10f, Rects[iCount,0].y, Screen.currentResolution.height - Rects[iCount,0].y  - 20f, 500), scrollPosition, new Rect(0, 0, 220, m_pModelList.Count*50));
			int iTemp = 0;
			foreach (Renderer mesh in m_pModelList) 
			{
				if (GUI.Button (new Rect (0f, (iTemp++) * 50, 300, 50), mesh.name)) 
				{					
					// Restores the previous pick to the scale saved when it was chosen, so only
					// one renderer is enlarged at a time.
					if(m_pRenderer != null)
					{
						m_pRenderer.transform.localScale = m_pOriginalSize;
					}
					m_pRenderer = mesh;
					m_pOriginalSize = m_pRenderer.transform.localScale;
					m_pRenderer.transform.localScale = m_pOriginalSize * 2f;
				}
			}
			GUI.EndScrollView();
		}

		if (m_pRenderer) 
		{
			int j = 0;
			// These buttons set absolute scales and leave m_pOriginalSize untouched.
			if (GUI.Button (Rects[j++,1], "Scale 1")) 
			{
				m_pRenderer.transform.localScale = new Vector3(1,1,1);
			}

			if (GUI.Button (Rects[j++,1], "Scale 2")) 
			{
				m_pRenderer.transform.localScale = new Vector3(2,2,2);
			}

			if (GUI.Button (Rects[j++,1], "Visible")) 
			{
				m_pRenderer.gameObject.SetActive(true);
			}

			if (GUI.Button (Rects[j++,1], "Disable")) 
			{
				m_pRenderer.gameObject.SetActive(false);
			}
		}

	}

}
