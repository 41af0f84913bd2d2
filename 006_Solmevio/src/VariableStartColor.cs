/*
 * Keeps a list of colours for the attached particle system and sets its start colour to the
 * selected entry. On enable, a missing list is created and seeded with white at index 0, which is
 * then applied.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VariableStartColor : MonoBehaviour, IMultiColored {
		
	private int m_CurrentColorIndex;

	public List<Color> m_Colors;

	void OnEnable()
	{
		if (m_Colors == null) {
			m_Colors = new List<Color>();
			m_CurrentColorIndex = 0;
			AddColor(Color.white);
			SwitchColor(m_CurrentColorIndex);
		}
	}			
	
	public void SwitchColor(int index)
	{
		m_CurrentColorIndex = index;
		GetComponent<ParticleSystem>().startColor = m_Colors[m_CurrentColorIndex];
	}

	public Color CurrentColor { 
		get {
			return m_Colors[m_CurrentColorIndex];
		}
		set {
			// Overwrites the selected entry but does not reapply it to the particle system; only
			// SwitchColor pushes a colour there.
			m_Colors[m_CurrentColorIndex] = value;
		}
	}

	/// <summary>
	/// Returns the index the colour was stored at, which is the count before adding.
	/// </summary>
	public int AddColor(Color color) {
		int index = m_Colors.Count;
		m_Colors.Add (color);
		return index;
	}

	public void ChangeColor(Color color, int index) {
		m_Colors[ index ] = color;
	}

	public int Size {		
		get {
			return m_Colors.Count;
		}
	}

	public IEnumerable<Color> Colors {
		get {
			return m_Colors;
		}
	}
}
