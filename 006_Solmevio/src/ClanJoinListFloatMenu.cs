/*
 * Menu shown beside a tapped clan row: Open places and shows it and stores the clan and request
 * ids that its owner reads back once Details is pressed.
 */
using UnityEngine;

public class ClanJoinListFloatMenu : MonoBehaviour
{
	[SerializeField] UIButton m_btnDetails;
	int m_iClanId;

	/// <summary>
	/// Holds -1 when Open gets no request id.
	/// </summary>
	int m_iRequestId;
        
	public void SetInputDelegate(EZInputDelegate delOnclickDetail)
	{
		m_btnDetails.SetInputDelegate (delOnclickDetail);
	}

	public void Open(Vector3 vPos, int iClanId, int iRequestId = -1)
	{
		transform.position = vPos - new Vector3 (0, 0, 10);
		gameObject.SetActive (true);
		m_iClanId = iClanId;
		m_iRequestId = iRequestId;
	}

	public void Close()
	{
		gameObject.SetActive (false);
	}

	public bool IsOpen()
	{
		return gameObject.activeInHierarchy;
	}

	public int GetSelectedClanId()
	{
		return m_iClanId;
	}

	public int GetRequestId()
	{
		return m_iRequestId;
	}
}
