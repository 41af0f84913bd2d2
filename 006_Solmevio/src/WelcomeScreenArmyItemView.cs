/*
 * A list item for one troop type, showing its icon and a thousands-formatted amount. The icon
 * texture is loaded from the troop-item bundle at the path built for the type. Size and alignment
 * come from the icon, with fallbacks when there is none. The item can also fade in, scale its icon
 * and show itself greyed out.
 */
using UnityEngine;

public class WelcomeScreenArmyItemView : UIListItemContainer, IContainerItem
{
	[SerializeField]	protected SimpleSprite		m_imgIcon;
	[SerializeField]	protected SpriteText		m_labelAmount;

	protected EnemyType 						m_eEnemyType;

	#region IContainerItem interface

    /// <summary>
    /// The interface's gameObject resolves to this component's own GameObject.
    /// </summary>
    GameObject IContainerItem.gameObject
    {
        get 
		{
			return base.gameObject;
        }
    }

	#endregion

	#region public
	public void SetIcon(EnemyType eEnemy, AvailableSkin eSkin)
	{
		m_eEnemyType = eEnemy;
		if (m_imgIcon!=null)
		{
			string sIconPath = DorvenexUtility.GetEnemyPath(eEnemy, 0);

			Texture2D textTroop = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, sIconPath);
			// If the texture does not load, the icon keeps whatever texture it had.
			if (textTroop!=null)
				m_imgIcon.SetTexture(textTroop);
		}
	}
	public void SetAmount(int iAmount)
	{
		if (m_labelAmount!=null)
			m_labelAmount.Text =  UtilityScript.ThousandFormat(iAmount, false);
	}

	public void AnimateShow(float fDelay)
	{	
		// Both parts are made transparent first, so the To-mode fade runs from 0 to 1 over 0.2 s
		// after fDelay.
		IColorable[] spriteList = new IColorable[] {m_imgIcon,m_labelAmount};
		for(int iSprite=0;iSprite<spriteList.Length;iSprite++)
		{
			if(spriteList[iSprite]!=null)
				spriteList[iSprite].SetColorAlpha(0);
		}
		VelsaniaFade.DoAlpha(spriteList, EZAnimation.ANIM_MODE.To,  1 , new EZAnimation.Interpolator(EZAnimation.linear), 0.2f, fDelay ,null ,null );
	}
	public void SetIconSizeScale(float fScale)
	{
		if (m_imgIcon != null)
			m_imgIcon.SetSizeScale(m_imgIcon.GetStartSizeScale() * fScale);
	}
    public ContainerAlignment.Alignment_Type GetAlignment(int axis)
	{
		if (m_imgIcon != null)
            return m_imgIcon.GetAlignment(axis);
        // With no icon, the item reports centre alignment and zero size.
        return ContainerAlignment.Alignment_Type.Center;
	}
    public Vector3 GetSize()
    {
		if (m_imgIcon != null)
			return m_imgIcon.GetSize();
        return Vector3.zero;
    }
	public EnemyType GetEnemyType()
	{
		return m_eEnemyType;
	}

	public void SetEnabled(bool bEnabled)
	{
		if (bEnabled)
		{

			if (m_imgIcon!=null)
			{ 
				m_imgIcon.SetColor(Color.white);
			}
			if (m_labelAmount!=null)
				m_labelAmount.SetColorAlpha(1);
		}else
		{
			// A disabled item shows a grey icon at half alpha and a half-transparent label.
			// Enabling restores white and full alpha.
			if (m_imgIcon!=null)
			{
				Color color = Color.gray;
				color.a =0.5f;
				m_imgIcon.SetColor(color);
			}
			if (m_labelAmount!=null)
				m_labelAmount.SetColorAlpha(0.5f);
		}
	}
	public SpriteRoot GetIcon()
	{
		return m_imgIcon;
	}

	#endregion
}
