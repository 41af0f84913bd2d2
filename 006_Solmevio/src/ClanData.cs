/*
 * Holds a clan's name, sugar value and id next to the UI elements that show them. Setting Name or
 * Sugar also writes the value into its label when that label is assigned, so the stored data and
 * the display stay in step. The icon is assigned from outside. The icon position, sugar icon, glow
 * and percent label are only exposed, for other code to place or fill.
 */
using UnityEngine;

[System.Serializable]
public class ClanData
{
	public ClanData() { }

	string m_sName;
	string m_sLogoPath;
	int m_iSugarValue;
	int m_iClanId;

	[SerializeField]
	SpriteText	   m_lblClanName;
	[SerializeField]
	SpriteText	   m_lblSugarValue;
	[SerializeField]
	SpriteRoot	   m_spriteSugarIcon;
	[SerializeField]
	Transform      m_ClanIconPosition;
	[SerializeField]
	SpriteRoot m_spriteBgGlow;
	[SerializeField]
	SpriteText m_lblPercentage;

	ClanIcon m_spriteClanIcon;

	public SpriteRoot Glow { get { return m_spriteBgGlow; } }

	public string Name
	{
		get
		{
			return m_sName;
		}
		set
		{
			m_sName = value;
			if(m_lblClanName != null)
			{
				m_lblClanName.Text = m_sName;
			}
		}
	}

	public int Sugar
	{
		get
		{
			return m_iSugarValue;
		}
		set
		{
			m_iSugarValue = value;
			if(m_lblSugarValue != null)
			{
				// The raw int is stored, and only the label gets the thousand-formatted text.
				m_lblSugarValue.Text = UtilityScript.ThousandFormat(value);
			}
		}
	}

	public int ID
	{
		get
		{
			return m_iClanId;
		}
		set
		{
			// Unlike Name and Sugar, the id has no label, so setting it changes no UI.
			m_iClanId = value;
		}
	}

	public SpriteText NameLabel { get { return m_lblClanName; } }
	public SpriteText SugarLabel { get { return m_lblSugarValue; } }

	public ClanIcon Icon {
		get {
			return m_spriteClanIcon;
		}
		set {
			m_spriteClanIcon = value;
		}
	}

	public Transform IconPosition {
		get{
			return m_ClanIconPosition;
		}
	}

	public SpriteRoot SugarIcon {
		get {
			return m_spriteSugarIcon;
		}
	}

	public SpriteText PercentLabel {
		get {
			return m_lblPercentage;
		}
	}
}
