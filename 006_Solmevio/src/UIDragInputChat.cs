/*
 * Turns a vertical drag on a sprite into opening or closing the chat popup. A drag starts downward
 * while the chat is open, or upward while it is closed. After that, each drag event converts the
 * pointer height into a 0–1 ratio that drives AnimateOpen. On release, that ratio is compared with
 * the last sampled one to decide whether the popup finishes opening or closing, and Reset clears
 * the state for the next gesture.
 */
using UnityEngine;

public class UIDragInputChat
{
	protected bool m_bStartedDrag;

	/// <summary>
	/// Last ratio sampled during the drag. It is updated only after a move of more than 0.05, and
	/// it is the reference point at release.
	/// </summary>
	protected float? m_fLatestRatio;

	protected BaseViewer m_pBaseViewer;

	public UIDragInputChat(AutoSpriteControlBase pSprite)
	{
		if (pSprite != null)
		{
			pSprite.AddInputDelegate(new EZInputDelegate(this.OnInput));
		}
		return;
	}

	protected void Reset()
	{
		this.m_bStartedDrag = false;
		this.m_fLatestRatio = null;
		return;
	}

	public void OnInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{
			Vector3 vDrag = ptr.devicePos - ptr.origPos;
			float fThreshold = UIManager.instance.dragThreshold;
			// Small taps under the UI drag threshold are ignored.
			if (!ptr.isTap || Mathf.Abs(vDrag.x) >= fThreshold || Mathf.Abs(vDrag.y) >= fThreshold)
			{
				bool bDragging = false;
				if (!this.m_bStartedDrag)
				{
					if (UIPopupManager.IsOpen<ChatPopup>())
					{
						if (vDrag.y < 0f)
						{
							this.m_bStartedDrag = true;
							UIPopupManager.GetPopup<ChatPopup>(false).AnimateBorders(false);
						}
					}
					else if (vDrag.y > 0f)
					{
						this.m_bStartedDrag = true;
					}
				}
				if (this.m_bStartedDrag)
				{
					bDragging = true;
				}
				if (bDragging)
				{
					// Clearing isTap stops the gesture from counting as a tap.
					ptr.isTap = false;
					ChatPopup chatPopup = this.OpenChat(true);
					if (chatPopup != null)
					{
						float ratio = this.GetChatDragRatio(ref ptr);
						chatPopup.AnimateOpen(ratio);
						if (this.m_fLatestRatio == null)
						{
							this.m_fLatestRatio = new float?(ratio);
							// The first sample is only recorded; there is nothing yet to compare
							// it with.
							return;
						}
						// From a stored 0.40, a ratio of 0.43 leaves it unchanged, but 0.46
						// replaces it.
						if (Mathf.Abs(this.m_fLatestRatio.Value - ratio) > 0.05f)
						{
							this.m_fLatestRatio = new float?(ratio);
						}
					}
				}
			}
		}
		else if (this.m_bStartedDrag && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP))
		{
			float fReleaseRatio = this.GetChatDragRatio(ref ptr);
			bool a_open;
			// Releasing above the last sample opens the popup; otherwise it closes with the ratio
			// inverted, so a release at 0.3 finishes closing at 0.7.
			if (this.m_fLatestRatio != null && fReleaseRatio > this.m_fLatestRatio.Value)
			{
				a_open = true;
			}
			else
			{
				a_open = false;
				fReleaseRatio = 1f - fReleaseRatio;
			}
			ChatPopup popup = UIPopupManager.GetPopup<ChatPopup>(true);
			if (popup != null)
			{
				popup.FinishDrag(a_open, fReleaseRatio);
			}
			this.Reset();
		}
		return;
	}

	protected ChatPopup OpenChat(bool bIgnoreAnim)
	{
		ChatPopup result = null;
		BaseViewer baseViewer = this.GetBaseViewer();
		if (baseViewer != null)
		{
			result = baseViewer.OpenChat(bIgnoreAnim);
		}
		return result;
	}

	protected float GetChatDragRatio(ref POINTER_INFO ptr)
	{
		float fRatio = 0f;
		if (UIManager.HasInstance())
		{
			Camera camera = UIManager.instance.GetDefaultUICamera().camera;
			if (camera != null)
			{
				Vector3 vWorldPos = camera.ScreenToWorldPoint(ptr.devicePos);
				float orthographicSize = camera.orthographicSize;
				// Maps the view's vertical span to 0–1. With an orthographic size of 5 and the
				// camera at y = 0, world y = 0 gives 0.5.
				fRatio = (vWorldPos.y + orthographicSize) / (orthographicSize * 2f);
			}
		}
		return fRatio;
	}

	protected BaseViewer GetBaseViewer()
	{
		BaseViewer result = null;
		if (this.m_pBaseViewer != null)
		{
			result = this.m_pBaseViewer;
		}
		else
		{
			// With no viewer stored, the management menu is tried first and then the visiting
			// menu.
			result = PanelControllerBase.GetPanel<ManagementMenu>();
			if (result == null)
			{
				result = PanelControllerBase.GetPanel<VisitingMenu>();
			}
		}
		return result;
	}
}
