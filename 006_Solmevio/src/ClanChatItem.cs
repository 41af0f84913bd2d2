/*
 * A pooled chat list entry that shows a name and a message and places a divider below the message.
 * Its pool hooks only store the owning pool.
 */
using UnityEngine;

public class ClanChatItem : UIListItemContainer, IPoolObject
{
    [SerializeField]
    SpriteText m_lblName;

    [SerializeField]
    SpriteText m_lblChatMsg;

    [SerializeField]
    SpriteText m_lblTimeInfo;

    [SerializeField]
    UISimpleSprite m_spriteDiv;
    #region Pool interface
    private IPool m_pool;

    public virtual void OnSpawn()
    {
    }

    public virtual void OnDespawn()
    {
    }

    public virtual void OnDespawnIn(float fTime)
    {
    }

    public IPool PoolOwner
    {
        get { return m_pool; }
        set { m_pool = value; }
    }
    #endregion
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// The message is padded with spaces so its first line starts after the name: a 9-character
    /// name label, colon included, adds ceil(11.7) = 12 spaces. The divider then goes 3 units plus
    /// half its own height below the message's bottom edge.
    /// </summary>
    public void SetChatItem(string sName, string sMessage, bool bIsAdmin)
    {
        if (m_lblName != null && m_lblChatMsg != null)
        {
            m_lblName.Text = sName + ":";
            m_lblChatMsg.Text = sMessage;

            for (int i = 0; i < Mathf.CeilToInt(m_lblName.Text.Length * 1.3f); i++)
            {
                m_lblChatMsg.Text = m_lblChatMsg.Text.Insert(0, " ");
            }
        }

        if (m_spriteDiv != null)
        {
            m_spriteDiv.transform.localPosition = new Vector3(m_spriteDiv.transform.localPosition.x,
                (m_lblChatMsg.transform.localPosition.y - m_lblChatMsg.GetSize().y) - m_spriteDiv.height / 2 - 3,
                  m_spriteDiv.transform.localPosition.z);
        }
    }
}
