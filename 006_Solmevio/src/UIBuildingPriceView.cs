/*
 * Price tag widget with an action text, an optional resource icon and a price, which also serves
 * as a container item. Size, alignment and layout go to its own UIContainer, with centre alignment
 * and zero size when none is set. Every SetValues overload funnels into the three-argument string
 * form, which shows the object, fills each part and then re-lays out.
 */
using UnityEngine;

public class UIBuildingPriceView : AutoReferenceMonoBehaviour, IContainerItem
{
	[SerializeField]
	protected UIContainer m_pContainer;

	[SerializeField]
	protected ResourceIcon m_imgResourceIcon;

	[SerializeField]
	protected SpriteText m_labelPrice;

	[SerializeField]
	protected SpriteText m_labelAction;

	public void UpdatePosition()
	{
		if (this.m_pContainer != null)
		{
			this.m_pContainer.UpdatePosition();
		}
	}

	public void SetVisible(bool bVisible)
	{
		base.gameObject.SetActive(bVisible);
	}

	public void SetActionText(string sText)
	{
		if (this.m_labelAction != null)
		{
			this.m_labelAction.Text = sText;
		}
	}

	public void SetPriceText(string sText)
	{
		if (this.m_labelPrice != null)
		{
			this.m_labelPrice.Text = sText;
		}
	}

	public void SetResourceIcon(RESOURCE_TYPE eResourceType)
	{
		if (this.m_imgResourceIcon != null)
		{
			// Undefined hides the icon, which is how the two-string SetValues shows a price
			// without one.
			if (eResourceType != RESOURCE_TYPE.Undefined)
			{
				this.m_imgResourceIcon.SetResourceState(eResourceType);
				this.m_imgResourceIcon.gameObject.SetActive(true);
			}
			else
			{
				this.m_imgResourceIcon.gameObject.SetActive(false);
			}
		}
	}

	public void SetValues(string sAction, RESOURCE_TYPE eResourceType, string sPrice)
	{
		this.SetVisible(true);
		this.SetActionText(sAction);
		this.SetResourceIcon(eResourceType);
		this.SetPriceText(sPrice);
		// Layout runs after the texts and icon change, so the container measures the final
		// contents.
		this.UpdatePosition();
	}

	public void SetValues(string sAction, string sPrice)
	{
		this.SetValues(sAction, RESOURCE_TYPE.Undefined, sPrice);
	}

	public void SetValues(string sAction, RESOURCE_TYPE eResourceType, int iPrice)
	{
		string sPrice = UtilityScript.ThousandFormat((long)iPrice, false);
		// The formatted number, for example from 1500, is prefixed with the resource's colour code
		// from DorvenexUtility and closed with "[#]".
		sPrice = DorvenexUtility.GetResourceColor(eResourceType) + sPrice + "[#]";
		this.SetValues(sAction, eResourceType, sPrice);
	}

	public ContainerAlignment.Alignment_Type GetAlignment(int axis)
	{
		if (this.m_pContainer != null)
		{
			return this.m_pContainer.GetAlignment(axis);
		}
		return ContainerAlignment.Alignment_Type.Center;
	}

	public Vector3 GetSize()
	{
		if (this.m_pContainer != null)
		{
			return this.m_pContainer.GetSize();
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Explicit interface member returning this component's own GameObject.
	/// </summary>
	GameObject IContainerItem.gameObject
	{
		get
		{
			return base.gameObject;
		}
	}
}
