/*
 * Places a small floating menu at a given position, shows only the requested add and visit
 * buttons, and labels the add button by friendship state. Callers assign the click handlers and
 * the selected player id separately.
 */
using UnityEngine;

public class ClanDetailFloatMenu : MonoBehaviour {

	[SerializeField]
	private UIButton m_btnAdd;
	[SerializeField]
	private UIButton m_btnVisit;

	private int m_iPlayerId;

	public void SetInputDelegate(EZInputDelegate delOnClickAdd, EZInputDelegate delOnClickVisit) {
		m_btnAdd.SetInputDelegate(delOnClickAdd);
		m_btnVisit.SetInputDelegate(delOnClickVisit);
	}

	public void Open(Vector3 vPos, bool bShowAdd, bool bShowVisit, bool bIsFriend = false) {
		this.transform.position = vPos;

		if (bIsFriend) {
			m_btnAdd.Text = Lokaki.GetText(376);
		}
		else {
			m_btnAdd.Text = Lokaki.GetText(375);
		}

		m_btnAdd.gameObject.SetActive(bShowAdd);
		m_btnVisit.gameObject.SetActive(bShowVisit);

		this.gameObject.SetActive(true);
	}

	public void Close() {
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// Uses activeInHierarchy, so this reports false while a parent is inactive, even after Open.
	/// </summary>
	public bool IsOpen() {
		return this.gameObject.activeInHierarchy;
	}

	public void SetPlayerId(int iId) {
		m_iPlayerId = iId;
	}

	public int GetSelectedPlayerId() {
		return m_iPlayerId;
	}
}
