/*
 * Runs a Game Center login against the web service. LoginWithGameCenter stores the caller's
 * callback, sets the service identifier to the Game Center id (or a debug override) and sends a
 * login request. OnLoginWithId routes the reply to success or failure handling. A server player
 * whose id differs from the local player's prompts the user to adopt that account, which restarts
 * the game, or to link instead. A USER_NOT_FOUND failure leads to syncing the local player with
 * Game Center. OnFinishFlow invokes the stored callback only on success and then clears it.
 */
using System.Collections;
using System;
using UnityEngine;

public class GCLoginManager
{
	/// <summary>
	/// Set by LoginWithGameCenter, invoked by OnFinishFlow when the flow succeeds, and cleared
	/// afterwards.
	/// </summary>
	private OnLoginWithSuccess m_pOnLoginWithSuccess;

	public delegate void OnLoginWithSuccess();
  
  public GCLoginManager()
  {
  }

  private void Log(string sLog)
  {
  }

  /// <summary>
  /// Returns the debug id when one is set, otherwise the identifier Game Center reports; both login
  /// and sync read the id from here.
  /// </summary>
  private string GetGameCenterId()
  {
    if (RenrenorGameCenter.m_sDebugGCId != null)
      return RenrenorGameCenter.m_sDebugGCId;

    return (RenrenorDirect.GameCenter.GetPlayerIdentifier());
  }

  ~GCLoginManager()
  {
    this.m_pOnLoginWithSuccess = null;
  }

  public void LoginWithGameCenter(OnLoginWithSuccess pOnLoginWithSuccess = null)
  {
    this.m_pOnLoginWithSuccess = pOnLoginWithSuccess;
    this.Log("LoginWithGameCenter");

    // The service identifier is set before the login request is sent.
    WebServiceHandler.GetInstance().UniqueIdentifier = GetGameCenterId();

    LoginWithId(GetGameCenterId());

    // The loading screen stays up until a response handler or a popup callback closes it.
    LoadingScreen.ShowLoading(Lokaki.GetText("LOADING_GC_LOGIN_TITLE"));
  }

  public void OnLoginWithGameCenter(bool bSuccess)
  {
    this.Log("OnLoginWithGameCenter bSuccess[" + bSuccess + "]");
  }

  public void LoginWithId(string sUserId)
  {
    this.Log("LoginWithId sDeviceData[" + sUserId + "]");

    // The reply arrives in OnLoginWithId.
    WebServiceHandler.GetInstance().Login(-1, sUserId, MapLoadScript.GetDeviceData(), OnLoginWithId);
  }

  private void ShowChoosePopup(int iLevel, CommonDefs.SimpleCommand pYes, CommonDefs.SimpleCommand pNo)
  {
    this.Log("ShowChoosePopup");

    // Input is unlocked so the popup buttons respond; SetDisableClose below forces a Yes or No
    // answer.
    UIManager.instance.UnlockInput();

    GenericPopup pPopup = GenericPopup.Spawn();
    string sDescription = Lokaki.GetText("S_ConnectLevelPopup_description");
    // For example, iLevel 12 turns "<level>" in the localized text into "12".
    sDescription = sDescription.Replace("<level>", iLevel.ToString());
    pPopup.ShowYesCancel(Lokaki.GetText("_ERROR_TITLE"), sDescription, pYes, pNo, Lokaki.GetText("YES"), Lokaki.GetText("NO"));
    pPopup.SetDisableClose(true);

    this.Log("iLevel[" + iLevel + "]");
  }

  private void ShowChooseLinkPopup(CommonDefs.SimpleCommand pYes, CommonDefs.SimpleCommand pNo)
  {
    this.Log("ShowChooseLinkPopup");

    UIManager.instance.UnlockInput();

    GenericPopup pPopup = GenericPopup.Spawn();
    pPopup.ShowYesCancel(Lokaki.GetText("_ERROR_TITLE"), Lokaki.GetText("_S_GCLOGINMANAGER_DESCRIPTION_PLAYERNOTFOUND"), pYes, pNo, Lokaki.GetText("I_UNDERSTOOD"), Lokaki.GetText("CANCEL"));
    pPopup.SetDisableClose(true);
  }

  private void ShowErrorPopup(string sDesc, CommonDefs.SimpleCommand pOnOkClick = null)
  {
    this.Log("ShowChooseLinkPopup");

    UIManager.instance.UnlockInput();

    GenericPopup pPopup = GenericPopup.Spawn();
    pPopup.ShowConfirm(Lokaki.GetText("_ERROR_TITLE"), sDesc, pOnOkClick);
  }

  private void OnLoginWithId(int passed, string act, string result, JsonObjectHelper resultJson)
  {
    this.Log("OnLoginWithId passed[" + passed + "] act[" + act + "] result[" + result + "] resultJson[" + resultJson + "])");

    // A passed value of 1 means success; the player save inside result.player_save is itself JSON
    // and is parsed separately.
    if (1 == passed)
    {
      Hashtable u = resultJson.GetHastable("result");
      JsonObjectHelper player = new JsonObjectHelper(u["player_save"].ToString());

      this.OnLoginSuccess(act, result, resultJson, player);
    }
    else
    {
      this.OnLoginFail(act, result, resultJson);
    }
  }

  private void OnLoginSuccess(string act, string result, JsonObjectHelper resultJson, JsonObjectHelper player)
  {
    string sUniqueIdentifier = player.GetString("uid", null);
    string sPlayerId = player.GetString("id", null);

    // A non-empty server id that differs from the local id, such as local 5 against "9", means the
    // account holds another save, so the user chooses.
    if (!string.IsNullOrEmpty(sPlayerId) && Player.GetInstance().GetData().GetId().ToString() != sPlayerId)
    {
      int iPlayerLevel = player.GetString("level", null).ToInt(0);
      this.ShowChoosePopup(iPlayerLevel, this.OnConfirmGCAccount, this.OnCancelGCAccount);
    }
    else if (sUniqueIdentifier == GetGameCenterId() && sPlayerId == Player.GetInstance().GetData().GetId().ToString())
    {
      LoadingScreen.CloseLoading();
      this.OnFinishFlowWithSuccess();
    }
    else
    {
      this.ShowErrorPopup("Not sure what happened..");
      LoadingScreen.CloseLoading();
    }

    this.Log("OnLoginSuccess Finish");
  }

  private void OnLoginFail(string act, string result, JsonObjectHelper resultJson)
  {
    // Only USER_NOT_FOUND leads to linking, and its return leaves the loading screen for the sync
    // or cancel path to close.
    if (result == "USER_NOT_FOUND")
    {
      // For this publisher, linking starts without asking the user.
      if ((Defs.Publisher_e)RenrenorConfigReader.GetPublisher() == Defs.Publisher_e.ELLAVAN)
      {
        this.OnConfirmSyncGC();
      }
      else
      {
        this.ShowChooseLinkPopup(this.OnConfirmSyncGC, this.OnCancelSyncGC);
      }

      return;
    }

    LoadingScreen.CloseLoading();
    this.OnFinishFlow(false);

    this.Log("OnLoginFail Finish");
  }

  private void OnConfirmSyncGC()
  {
    WebServiceHandler.GetInstance().SetLoggedPlayer(Player.GetInstance().GetData().GetId(), GetGameCenterId());
    WebServiceHandler.GetInstance().SyncWithGameCenter(this.OnSyncWithGameCenterResponse);

    LoadingScreen.ShowLoading(Lokaki.GetText("LOADING_GC_SYNC_TITLE"));
  }

  private void OnSyncWithGameCenterResponse(int passed, string act, string result, JsonObjectHelper resultJson)
  {
    this.Log("OnSyncWithGameCenterResponse passed[" + passed + "] act[" + act + "] result[" + result + "] resultJson[" + resultJson + "])");

    if (1 == passed)
    {
      // The flow finishes only after the user confirms this popup.
      this.ShowErrorPopup(Lokaki.GetText("S_GCLOGINMANAGER_SUCCESSSYNC"), this.OnFinishFlowWithSuccess);
    }
    else
    {
      this.ShowErrorPopup("result[" + result + "]");
      this.OnFinishFlow(false);
    }

    LoadingScreen.CloseLoading(); 
  }

  private void OnCancelSyncGC()
  {
    // Cancelling the link still reports success to the caller.
    this.OnFinishFlow(true);
    this.Log("OnCancelSyncGC");

    LoadingScreen.CloseLoading();
  }

  /// <summary>
  /// Adopting the server account locks input, resets the normal save and restarts the game without
  /// invoking the flow callback.
  /// </summary>
  private void OnConfirmGCAccount()
  {
    this.Log("OnConfirmGCAccount");

    UIManager.instance.LockInput();

    WebServiceHandler.GetInstance().ResetNormalSave();

    LoadingScreen.CloseLoading();
    
    this.Log("Delete PlayerPrefs");

    DailyQuestController.GetInstance().Refresh();
    GameRestarter.Restart();
  }

  private void OnCancelGCAccount()
  {
    this.Log("OnCancelGCAccount");

    // Declining the other account falls back to offering the link.
    this.ShowChooseLinkPopup(this.OnConfirmSyncGC, this.OnCancelSyncGC);

    LoadingScreen.CloseLoading();
  }

  private void OnFinishFlowWithSuccess()
  {
    this.OnFinishFlow(true);
  }

  private void OnFinishFlow(bool bLoginSuccess)
  {
    if (bLoginSuccess && m_pOnLoginWithSuccess != null)
      this.m_pOnLoginWithSuccess();

    this.m_pOnLoginWithSuccess = null;
  }
}
