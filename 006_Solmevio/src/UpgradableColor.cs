/*
 * Applies an upgrade level to a set of particle colour holders. Each holder that has enough
 * colours switches to that index, and the level is stored only if at least one holder switched.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpgradableColor : MonoBehaviour, IUpgradable 
{
	public List<VariableStartColor> m_VariableColorObjects;	

	private int m_Level = -1;
	public int Level {
		get {
			return m_Level;			
		}
		set {
			if (value < 0 || m_Level == value)
				return;

			var hasUpgraded = false;			
			for (int i=0; i < m_VariableColorObjects.Count; i++)	{
				var currentObject = m_VariableColorObjects[i];
				
				// A holder needs more than value colours; for example, level 2 switches only
				// holders with 3 or more colours and skips the rest.
				if (value < currentObject.Size) {
					currentObject.SwitchColor(value);
					hasUpgraded = true;
				}																			
			}
			
			if (hasUpgraded)
				m_Level = value;
		}
	}

	void OnEnable()
	{
		if (m_VariableColorObjects == null)
			m_VariableColorObjects = new List<VariableStartColor>();
	}
}
