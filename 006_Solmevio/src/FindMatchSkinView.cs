/*
 * A button that shows one collectable skin's texture and reports clicks to a delegate. Its parent
 * container, which FindMatchSkinViewContainer sets in its Awake, is used to register extra sprites
 * with the scroll list and to scroll the list to this button's row.
 */
using System;
using UnityEngine;


public class FindMatchSkinView : UIButton
{
    protected Action<FindMatchSkinView> m_delOnClick;

    [SerializeField]
    protected SimpleSprite m_pIcon;

    protected FindMatchSkinViewContainer m_pParentContainer;

    /// <summary>
    /// Uses the icon's size when there is an icon, so layout follows the visible texture rather
    /// than the button.
    /// </summary>
    public override Vector3 GetSize()
    {
        if (m_pIcon != null)
        {
            return m_pIcon.GetSize();
        }
        return base.GetSize();
    }

    public override void Start()
    {
        base.Start();
        // Points the button's invoke target at this object's OnClick by name, so renaming OnClick
        // breaks click routing.
        scriptWithMethodToInvoke = this;
        methodToInvoke = "OnClick";
    }

    protected void OnClick()
    {
        if (m_delOnClick != null)
        {
            m_delOnClick(this);
        }
    }

    public void SetData(CollectableItemData pData)
    {
        // Stored before the texture is set; GetCollectableItemData reads it back, type-checked.
        Data = pData;
      
        if (m_pIcon != null)
        {
            m_pIcon.SetTexture(DorvenexUtility.GetGUISkinTexture(pData));
        }
    }

    public CollectableItemData GetCollectableItemData()
    {
        if (Data is CollectableItemData)
        {
            return (CollectableItemData)Data;
        }
        return null;
    }

    public void SetClickDelegate(Action<FindMatchSkinView> del)
    {
        m_delOnClick = del;
    }

    public void SetParentContainer(FindMatchSkinViewContainer pParentContainer)
    {
        m_pParentContainer = pParentContainer;
    }

    public FindMatchSkinViewContainer GetParentContainer()
    {
        return m_pParentContainer;
    }

    public void AddSprite(SpriteBase pSprite)
    {
        if (pSprite == null)
        {
            return;
        }

        pSprite.GetTransform().parent = transform;
        pSprite.GetTransform().localPosition = Vector3.zero;
        pSprite.GetTransform().localScale = Vector3.one;

        // The sprite is always parented and reset. It is added to the container and unhidden only
        // when the container sits in a scroll list.
        if (m_pParentContainer != null && m_pParentContainer.GetScrollList() != null)
        {
            m_pParentContainer.AddChild(pSprite.gameObject, true);
            if (pSprite.IsHidden())
            {
                pSprite.Hide(false);
            }
        }
    }

    public void RemoveSprite(SpriteBase pSprite)
    {
        if (pSprite == null)
        {
            return;
        }

        if (m_pParentContainer != null && m_pParentContainer.GetScrollList() != null)
        {
            m_pParentContainer.RemoveChild(pSprite.gameObject);
        }
    }

    public void ScrollToMe(float fDuration = 0f)
    {
        if (m_pParentContainer != null && m_pParentContainer.GetScrollList() != null)
        {
            // Scrolls to the containing row, because the list positions rows and not the
            // individual buttons.
            m_pParentContainer.GetScrollList().ScrollToItem(m_pParentContainer, fDuration, EZAnimation.EASING_TYPE.Vanish);
        }
    }
}
