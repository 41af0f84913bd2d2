/*
 * Keeps a chat scroll list bounded and scrolled to its newest item.
 */
using UnityEngine;

public class ClanChatController
{
    private const int CHAT_ITEMS_LIMIT = 50;

    private UIScrollList m_pScrollRef;

    private string[] m_vRandomNames = new string[]{ "Alex", "Sam the Brave", "Robin", "kiwi42", "Maria Storm"};

    public ClanChatController(UIScrollList scrollChat)
    {
        m_pScrollRef = scrollChat;
    }

    /// <summary>
    /// Because the check is &lt;= 50, the list grows to 51 items. From then on each add first
    /// removes the oldest, holding the list at 51, and then scrolls to the last item over 0.1
    /// seconds.
    /// </summary>
    public void AddChatItem(ClanChatItem pItem)
    {
        if (m_pScrollRef.Count <= CHAT_ITEMS_LIMIT)
        {
            m_pScrollRef.AddItem(pItem);
        }
        else
        {
            m_pScrollRef.RemoveItem(0, false);
            m_pScrollRef.AddItem(pItem);
        }

        m_pScrollRef.ScrollToItem(m_pScrollRef.GetItem(m_pScrollRef.Count - 1), 0.1f);
    }
}
