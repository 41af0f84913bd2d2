/*
 * First chapter: opens the choose-nick popup in a coroutine on the manager, and finishes 0.2
 * seconds after the popup's close delegate clears m_bIsChooseNickPopupOpen.
 */
using System.Collections;

public class TutorialBattleChooseName : TutorialBattleBase
{
	private	bool	m_bIsChooseNickPopupOpen;

	public override TUTORIAL_TYPE GetTutorialType()
	{
		return TUTORIAL_TYPE.ChangeName;
	}

	public override void Init(CommonDefs.SimpleCommand pOnFinishCallback)
	{
		base.Init (pOnFinishCallback);

		EventsHelper.OnFinishBattleTutorialStep(TutorialBattleDefs.EVENT_OPEN);
		// Runs on Manager because this class is not a MonoBehaviour and cannot start coroutines
		// itself.
		Manager.StartCoroutine(ChangeNamePopup());
	}

	private IEnumerator ChangeNamePopup()
	{
		ChooseNickPopup pNickPopup = UIPopupManager.GetPopup<ChooseNickPopup>(false);

		if (pNickPopup != null)
		{
			UIManager.instance.UnlockInput();

			m_bIsChooseNickPopupOpen = true;

			pNickPopup.AddCloseDelegate(OnCloseChooseNickPopup);

			pNickPopup.Open();
			pNickPopup.SetConnectFacebookVisible(true);
		}
		else
		{
			// Without the popup the flag stays false, so the wait loop is skipped and the chapter
			// still finishes.
			UnityEngine.Debug.LogError("No ChooseNickPopup popup!");
			UIPopupManager.GetPopup<TutorialPopup>(false).Finish();
		}

		while (m_bIsChooseNickPopupOpen)
			yield return null;

		yield return new UnityEngine.WaitForSeconds(0.2f);

		Finish();
	}

	private void OnCloseChooseNickPopup()
	{
		m_bIsChooseNickPopupOpen = false;
	}
}
