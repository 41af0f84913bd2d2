/*
 * A list row holding a UI container and the donation tiles placed in it.
 */
using System.Collections.Generic;
using UnityEngine;
public class DonationListItemContainer : UIListItemContainer
{
    [SerializeField]
    public UIContainer m_container;
    public List<DonationFloatMenuItem> m_listItems = new List<DonationFloatMenuItem>();
}
