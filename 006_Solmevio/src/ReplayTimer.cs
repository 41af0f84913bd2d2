/*
 * Each frame writes the replay's remaining time plus one to the label, formatted by
 * DorvenexUtility.
 */
using UnityEngine;

public class ReplayTimer : AutoReferenceMonoBehaviour
{
	[SerializeField]
	protected SpriteText m_lblTime;

	public void Update()
	{
		this.m_lblTime.Text = DorvenexUtility.TimeToStringFormat(ReplaySystem.Instance.ReplayPlayer.GetRemainingTime() + 1L);
	}
}
