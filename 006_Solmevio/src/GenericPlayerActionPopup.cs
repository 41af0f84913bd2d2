/*
 * Builds a context menu of actions on another player and runs the chosen one. Callers set the
 * target with SetPlayerTarget, place the menu with SetUITarget, then pass ACTION flags or an array
 * to SetActions. GetAction turns each ACTION into a PlayerAction with a Lokaki text id, a button
 * style, a show condition and a click handler. AddAction clones the sample button for each action
 * whose condition passes for the target. A press closes the popup and runs the stored handler on
 * the target, while the two veteran actions ask the server for the target's role and add their
 * button when the answer arrives.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Enums.Extensions;



public class GenericPlayerActionPopup : DorvenexPopupBase
{
    /// <summary>
    /// Lazily built cache of every ACTION except All, shared by all instances; GetAllAction fills
    /// it.
    /// </summary>
    static protected ACTION[] m_vAllAction; 

    [SerializeField]
    protected Transform m_tContent;
    [SerializeField]
    protected UIButton m_pSampleButton;
    [SerializeField]
    protected UIContainer m_pAlignerButtons;

    [SerializeField]
    protected SpriteRoot m_spriteBackground;
    [SerializeField]
    protected Vector2 m_vBonusSize;

    /// <summary>
    /// Passed to every show condition and click handler; AddAction reads it at build time, so
    /// SetPlayerTarget has to come before SetActions or AddAction.
    /// </summary>
    protected PlayerInfo m_pPlayerTarget;

    /// <summary>
    /// Only one pending role callback is held: each RequestPlayerRole call overwrites it, and every
    /// successful response goes to whichever one is stored at that moment.
    /// </summary>
    protected Action<string> m_delOnRequestRole;

    /// <summary>
    /// Single-bit values that can be OR-ed, with All (0xFFFF) covering every listed bit; for
    /// example, FriendAdd | ClanDetail is 0x0A, which SetActions turns into those two buttons.
    /// </summary>
    public enum ACTION
    {
        Visit = 0x00000001,
        FriendAdd = 0x00000002,
        FriendRemove = 0x00000004,
        ClanDetail = 0x00000008,
        ClanInvite = 0x00000010,
        VeteranTrain = 0x00000040,
        VeteranRequest = 0x00000080,
        PrivateMessage = 0x00000100,

        All = 0xFFFF
    };

    /// <summary>
    /// One menu entry; its condition is checked once, when the button is built, and its click
    /// handler receives the player target.
    /// </summary>
    public class PlayerAction
    {
        public int m_iLokakiId;
        public string m_sButtonStyle;
        public Func<PlayerInfo, bool> m_pFunctionShowCondition;
        public Action<PlayerInfo> m_pOnClick;
    }

    // //
    // Show animations
    protected override void DoShowAnimation()
    {
        DoShowAnimationCustom();
    }

    protected override void DoHideAnimation()
    {
        DoHideAnimationCustom();
    }

    protected override void OnWake()
    {
        base.OnWake();

        VelsaniaAudioList.GetInstance().Play("Click_Positive");
    }

    /// <summary>
    /// Dereferences m_pPlayerTarget, so the target must be set before the popup wakes.
    /// </summary>
    protected override void AfterWake()
    {
        base.AfterWake();

        Debug.Log("Player: "+m_pPlayerTarget.DebuggerDisplay);

    }

    protected override void OnClose()
    {
        base.OnClose();
    }

    protected override void OnSleep()
    {
        base.OnSleep();
    }

    public override Color GetShadowColor()
    {
        // Alpha 0 makes the shadow colour fully transparent.
        return new Color(0, 0, 0, 0.0f);    
    }

    // //
    // Utils functions
    public void Clear()
    {
        if (m_pAlignerButtons != null)
        {
            // SetActions calls this first, so each rebuild starts from an empty container.
            m_pAlignerButtons.Clear(true);
        }
    }

    public void SetUITarget(GameObject pTarget, Vector3? vOffset = null)
    {
        // Moves the content to the target's world position, keeping the content's own z, then adds
        // the offset; a null target uses the origin. Example: target (10, 5, 0), content z -2 and
        // offset (0, 30, 0) give (10, 35, -2).
        if (m_tContent != null)
        {
            Vector3 vPosition;
            if (pTarget != null)
            {
                Transform pTransformTarget = pTarget.transform;
                vPosition = pTransformTarget.position;
            }
            else
            {
                vPosition = Vector3.zero;
            }

            vPosition.z = m_tContent.position.z;
            vPosition += vOffset ?? Vector3.zero;

            m_tContent.position = vPosition;
        }
    }

    public void SetPlayerTarget(PlayerInfo pPlayerInfo)
    {
        m_pPlayerTarget = pPlayerInfo;
    }

    public void SetActions(GenericPlayerActionPopup.ACTION eAtion)
    {
        // Built in GetAllAction order, so the buttons follow enum value order whatever order the
        // flags were combined in.
        List<ACTION> vCurrentList = new List<ACTION>(8);
        foreach (ACTION eItem in GenericPlayerActionPopup.GetAllAction())
        {
            if (eAtion.Has(eItem))
            {
                vCurrentList.Add(eItem);
            }
        }

        SetActions(vCurrentList.ToArray());
    }

    public void SetActions(GenericPlayerActionPopup.ACTION[] vAction)
    {
        Clear();

        if (m_pSampleButton == null)
        {
            return;
        }

        if (m_pAlignerButtons == null)
        {
            return;
        }

        // All counts only as the first element. Its expansion includes All itself, for which
        // GetAction returns null and AddAction returns early, so every other action is still
        // added.
        if (vAction != null && vAction.Length > 0 && vAction[0] == ACTION.All)
        {
            vAction = ((ACTION[])System.Enum.GetValues(typeof(ACTION)));
        }

        // The sample serves only as a template; hiding it keeps it out of the menu, and its clones
        // start inactive until AddAction activates them.
        m_pSampleButton.gameObject.SetActive(false);

        for (int i = 0; i < vAction.Length; ++i)
        {
            ACTION eAction = vAction[i];
            PlayerAction pPlayerAction = GetAction(eAction);

            // Passing false defers alignment and background sizing to the single pass after the
            // loop.
            AddAction(pPlayerAction, false);
        }

        m_pAlignerButtons.UpdatePosition();

        UpdateBackgroundSize();
    }

    public void AddAction(PlayerAction pPlayerAction, bool bUpdateAlign)
    {
        if (m_pSampleButton == null)
        {
            return;
        }

        if (m_pAlignerButtons == null)
        {
            return;
        }

        if (pPlayerAction == null)
        {
            return;
        }

        bool bShouldAdd = true;
        // An action with no condition is always shown.
        if (pPlayerAction.m_pFunctionShowCondition != null)
        {
            bShouldAdd = pPlayerAction.m_pFunctionShowCondition(m_pPlayerTarget);
        }

        if (bShouldAdd)
        {
            // Each call makes a new clone of the sample button.
            GameObject pButton = (GameObject)Instantiate(m_pSampleButton.gameObject);
            UIButton pUIButton = pButton.GetComponent<UIButton>();
            pUIButton.SetStyle(pPlayerAction.m_sButtonStyle);
            if (pUIButton.spriteText != null)
            {
                pUIButton.spriteText.Text = Lokaki.GetText(pPlayerAction.m_iLokakiId);
            }
            pUIButton.SetInputDelegate(OnInputButton);
            // All buttons share OnInputButton; Data carries the PlayerAction, so the handler knows
            // which entry was pressed.
            pUIButton.Data = pPlayerAction;
            pButton.gameObject.SetActive(true);

            m_pAlignerButtons.AddItem(pButton, false);

            IEZControl pControl = pUIButton as IEZControl;
            pControl.GetTransform().localPosition = Vector3.zero;

            // The veteran role responses pass true, because they add a button after the menu has
            // already been laid out.
            if (bUpdateAlign)
            {
                m_pAlignerButtons.UpdatePosition();
                UpdateBackgroundSize();
            }
        }
    }

    public void AddAction(PlayerAction[] vPlayerAction, bool bUpdateAlign)
    {
        // A null or empty array adds nothing and skips realignment even when bUpdateAlign is true.
        if (vPlayerAction != null && vPlayerAction.Length > 0)
        {
            for (int i = 0; i < vPlayerAction.Length; ++i)
            {
                PlayerAction pPlayerAction = vPlayerAction[i];
                AddAction(pPlayerAction, false);
            }

            if (bUpdateAlign && m_pAlignerButtons != null)
            {
                m_pAlignerButtons.UpdatePosition();
                UpdateBackgroundSize();
            }
        }
    }

    protected void UpdateBackgroundSize()
    {
        if (m_pAlignerButtons == null)
        {
            return;
        }

        if (m_spriteBackground != null)
        {
            // Height is the container height plus m_vBonusSize.y; the x sum is dropped on the next
            // line because the background keeps its current width.
            Vector2 vContainerSize = (Vector2)m_pAlignerButtons.GetSize();
            vContainerSize += this.m_vBonusSize;
            
            vContainerSize.x = m_spriteBackground.GetSize().x;

            m_spriteBackground.width = vContainerSize.x;
            m_spriteBackground.height = vContainerSize.y;

            m_spriteBackground.SetSize(vContainerSize);

            if (m_tContent != null)
            {
                Vector3 vPosition = m_tContent.localPosition;
                // fNewY is half the new height minus the content's local y, and it is capped at
                // 160 by moving the content by the excess. Example: y = -100 and height 200 give
                // fNewY = 200, so y becomes -60 and the value is exactly 160.
                float fNewY = (-vPosition.y + vContainerSize.y * 0.5f);

                if (fNewY > 160)
                {
                    vPosition.y += fNewY - 160;
                    m_tContent.localPosition = vPosition;
                }
            }
        }
    }

    public PlayerAction GetAction(ACTION eAction)
    {
        // All is not an action itself; returning null makes AddAction ignore it.
        if (eAction == ACTION.All)
        {
            return null;
        }

        PlayerAction pAction = new PlayerAction();

        // Values without a case keep these defaults: text id 0, ButtonConfirm style, no condition
        // and no handler.
        int iLokakiId = 0;
        string sButtonStyle = "ButtonConfirm";
        Func<PlayerInfo, bool> pFunctionShowCondition = null;
        Action<PlayerInfo> pOnClick = null;

        switch (eAction)
        {
            case ACTION.Visit:
                iLokakiId = 189;
                sButtonStyle = "ButtonConfirm";
                pOnClick = delegate(PlayerInfo pPlayerInfo)
                {
                    GameModeChanger.GetInstance().LoadVisitor(pPlayerInfo.GetId());
                };
                break;

            case ACTION.FriendAdd:
                iLokakiId = 375;
                sButtonStyle = "ButtonConfirm";
                // FriendAdd and FriendRemove test the same IsFriend call with opposite results, so
                // at most one of the two appears for a target.
                pFunctionShowCondition = (pPlayerInfo) => 
                {
                    if (FriendsManager.Instance.IsFriend(pPlayerInfo.GetId()))
                    {
                        return false;
                    }
                    return true;
                };
                pOnClick = (pPlayerInfo) =>
                {
                    WebServiceHandler.GetInstance().AddFriend(pPlayerInfo.GetId(),
                        (passed, act, result, resultJson) =>
                    {
                            // Only passed == 1 counts as success; other results show nothing.
                            if (passed == 1)
                            {
                                RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnFriendAdd);
                                GenericPopup pPopup = GenericPopup.Spawn();
                                if (pPopup != null)
                                {
                                    // The confirmation text has its <Player> placeholder replaced
                                    // by the target's name.
                                    pPopup.ShowConfirm(Lokaki.GetText(850), Lokaki.GetText(851).Replace("<Player>", pPlayerInfo.GetName()));
                                }
                            }
                        });
                };
                break;

            case ACTION.FriendRemove:
                iLokakiId = 376;
                sButtonStyle = "ButtonRed";
                pFunctionShowCondition = (pPlayerInfo) =>
                {
                    if (FriendsManager.Instance.IsFriend(pPlayerInfo.GetId()))
                    {
                        return true;
                    }

                    return false;
                };
                pOnClick = (pPlayerInfo) =>
                {
                    WebServiceHandler.GetInstance().RemoveFriend(pPlayerInfo.GetId(),
                        (passed, act, result, resultJson) =>
                    {
                            if (passed == 1)
                            {
                                // The local friend list changes only after the server accepts the
                                // removal; the removal event then carries the target id.
                                FriendsManager.Instance.RemoveFriend(pPlayerInfo.GetId());
                                RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnFriendRemove, pPlayerInfo.GetId());
                            }
                    });
                };
                break;

            case ACTION.ClanDetail:
                iLokakiId = 166;
                sButtonStyle = "ButtonMisc";
                pFunctionShowCondition = (pPlayerInfo) =>
                {
                    // Shown only when the target belongs to a clan; the handler opens
                    // ClanDetailsPopup for that clan id.
                    if (pPlayerInfo.HasClan())
                    {
                        return true;
                    }
                    return false;
                };
                pOnClick = (pPlayerInfo) =>
                {
                    ClanDetailsPopup pPopup = UIPopupManager.GetPopup<ClanDetailsPopup>(false);
                    if (pPopup != null)
                    {
                        int iClanId = pPlayerInfo.GetClanId();
                        int iPlayerId = pPlayerInfo.GetId();

                        pPopup.Open(iClanId, false);
                    }
                };
                break;

            case ACTION.ClanInvite:
                iLokakiId = 312;
                sButtonStyle = "ButtonMisc";
                pFunctionShowCondition = CanInviteToClan;
                pOnClick = (pPlayerInfo) =>
                {
                    WebServiceHandler.GetInstance().InviteClanMember(pPlayerInfo.GetId(),
                        (passed, act, result, resultJson) =>
                    {
                        // passed == 0 is the failure branch: it stops the timeout for act and
                        // shows one message for ERROR_CLAN_IS_FULL and another for any other
                        // error. Any other value shows the success message with the player's name.
                        if (passed == 0)
                        {
                            WebServiceHandler.GetInstance().StopTimeOut(act);
                            GenericPopup pPopup = GenericPopup.Spawn();
                            if (result == "ERROR_CLAN_IS_FULL")
                            {
                                pPopup.ShowConfirm(Lokaki.GetText(409));
                            }
                            else
                            {
                                pPopup.ShowConfirm(Lokaki.GetText(456));
                            }
                        }
                        else
                        {
                            GenericPopup pPopup = GenericPopup.Spawn();
                            pPopup.ShowConfirm(Lokaki.GetText(850), Lokaki.GetText(878).Replace("<Player>", pPlayerInfo.GetName()));
                        }
                    });
                };
                break;


            case ACTION.VeteranTrain:
                // This condition always returns false, so SetActions never builds a VeteranTrain
                // button directly. When the veteran system is enabled and the local player has the
                // veteran patent, it requests the target's role. If that role has the new patent,
                // it adds a separate action through AddAction with realignment.
                pFunctionShowCondition = (pPlayerInfo) =>
                {
                    if (WebServiceHandler.GetInstance().m_ServerDefs.IsVeteranSystemEnabled())
                    {
                        ChatRoleInfo pMyInfo = Player.GetInstance().GetData().GetChatRoleInfo();
                        if (pMyInfo != null && pMyInfo.IsPatent("veteran"))
                        {
                            RequestPlayerRole(pPlayerInfo.GetId(), (sRole) =>
                            {
                                ChatRoleInfo pTargetInfo = GameDataReader.GetChatRoleInfo(sRole);

                                if (pTargetInfo != null && pTargetInfo.IsPatent("new"))
                                {
                                    PlayerAction pPlayerAction = new PlayerAction();
                                    pPlayerAction.m_pOnClick = delegate (PlayerInfo pPlayerTarget)
                                    {
                                        WebServiceHandler.GetInstance().ProcessVSRequest(pPlayerTarget.GetId(), ServerMessageType.VSYSTEM_VETERAN_RECRUIT, null);
                                        OnFlurryEventClick("VeteranTrain");
                                    };
                                    // The built entry shows unconditionally, since the role check
                                    // has already passed, and its handler reports its own tap
                                    // because the shared tap report below is attached only in
                                    // GetAction.
                                    pPlayerAction.m_pFunctionShowCondition = (arg) => { return true; };
                                    pPlayerAction.m_iLokakiId = 1689;
                                    pPlayerAction.m_sButtonStyle = "ButtonMisc";

                                    AddAction(pPlayerAction, true);

                                }
                            });
                        }
                    }

                    return false;
                };
                break;

            case ACTION.VeteranRequest:
                // VeteranTrain with the roles swapped: a local player with the new patent sees
                // this button only for a veteran target, again added later from the role response.
                pFunctionShowCondition = (pPlayerInfo) =>
                {
                    if (WebServiceHandler.GetInstance().m_ServerDefs.IsVeteranSystemEnabled())
                    {
                        ChatRoleInfo pMyInfo = Player.GetInstance().GetData().GetChatRoleInfo();
                        if (pMyInfo != null && pMyInfo.IsPatent("new"))
                        {
                            RequestPlayerRole(pPlayerInfo.GetId(), (sRole) =>
                            {
                                ChatRoleInfo pTargetInfo = GameDataReader.GetChatRoleInfo(sRole);

                                if (pTargetInfo != null && pTargetInfo.IsPatent("veteran"))
                                {
                                    PlayerAction pPlayerAction = new PlayerAction();
                                    pPlayerAction.m_pOnClick = delegate (PlayerInfo pPlayerTarget)
                                    {
                                        WebServiceHandler.GetInstance().ProcessVSRequest(pPlayerTarget.GetId(), ServerMessageType.VSYSTEM_VETERAN_RECRUIT, null);
                                        OnFlurryEventClick("VeteranRequest");
                                    };
                                    pPlayerAction.m_pFunctionShowCondition = (arg) => { return true; };
                                    pPlayerAction.m_iLokakiId = 1690;
                                    pPlayerAction.m_sButtonStyle = "ButtonMisc";

                                    AddAction(pPlayerAction, true);
                                }
                            });
                        }
                    }

                    return false;
                };
                break;

            case ACTION.PrivateMessage:
                iLokakiId = 1303;
                sButtonStyle = "ButtonConfirm";
                pOnClick = (pPlayerInfo) =>
                {
                    DorvenexUtility.OpenPopupSendPrivateMessage(pPlayerInfo.GetId(), pPlayerInfo.GetName());
                };
                break;

            default:
                break;
        }

        // A missing condition becomes one that always passes.
        if (pFunctionShowCondition == null)
        {
            pFunctionShowCondition = (arg) => { return true; };
        }

        // Appending with += makes the tap report run after the action's own handler; actions
        // without a handler, such as the two veteran ones, get no report here.
        if (pOnClick != null)
        {
            // Tool to flurry
            pOnClick += (obj) => OnFlurryEventClick(eAction.ToString());
        }

        pAction.m_iLokakiId = iLokakiId;
        pAction.m_sButtonStyle = sButtonStyle;
        pAction.m_pFunctionShowCondition = pFunctionShowCondition;
        pAction.m_pOnClick = pOnClick;

        return pAction;
    }

    protected bool CanInviteToClan(PlayerInfo pAnother)
    {
        bool bShow = false;

        // Shown only when the local player has a clan, the target has none, and
        // ClanPermissionsController allows invites.
        if (Player.GetInstance().GetData().HasClan() && 
            pAnother.HasClan() == false &&
            ClanPermissionsController.Instance.CanInviteToClan)
        {
            bShow = true;
        }

        return bShow;
    }

    protected void OnInputButton(ref POINTER_INFO ptr)
    {
        // Only press events act; other pointer events on the buttons are ignored.
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            // targetObj is read as IEZDragDrop to reach the Data set in AddAction.
            PlayerAction pPlayerAction = ((IEZDragDrop)ptr.targetObj).Data as PlayerAction;
            if (pPlayerAction != null)
            {
                // The handler goes to CloseAndDoSomething as a callback and receives the current
                // target as its argument.
                CloseAndDoSomething(() =>
                {
                    pPlayerAction.m_pOnClick(m_pPlayerTarget);
                });
            }
        }
    }

    // //
    // Request player data
    public void RequestPlayerRole(int iPlayerId, Action<string> delOnRequest)
    {
        // A null callback logs an error and sends no request.
        if (delOnRequest == null)
        {
            Debug.LogError("Why are you requesting a player's role whitout a delegate?");
            return;
        }

        Debug.Log("#TODO: RequestPlayer Role id: " + iPlayerId);

        // The response arrives in OnRequestPlayerRoleResponse, which forwards the role string to
        // the stored callback.
        WebServiceHandler.GetInstance().RequestPlayerRole(iPlayerId, OnRequestPlayerRoleResponse);
        m_delOnRequestRole = delOnRequest;
    }

    protected void OnRequestPlayerRoleResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // Failed responses are dropped, so the callback is not called and no veteran button is
        // added.
        if (passed == 1)
        {
            string sRole = resultJson.GetString("result");

            if(m_delOnRequestRole != null)
            {
                m_delOnRequestRole(sRole);
            }
        }
    }

    // //
    // Flurry
    public void OnFlurryEventClick(string sButtonType)
    {
        // Reports the tap under "Player Float Menu" with the button type, such as the ACTION name
        // "Visit".
        EventsHelper.OnUITapped("Player Float Menu", sButtonType);
    }

    // //////////////////////////////////////////////////////////////////////////
    // Static methods

    public static ACTION[] GetAllAction()
    {
        if(m_vAllAction == null)
        {
            // Enum.GetValues returns the values sorted by magnitude, so after All is removed the
            // cache reads Visit, FriendAdd, FriendRemove, ClanDetail, ClanInvite, VeteranTrain,
            // VeteranRequest, PrivateMessage.
            ACTION[] vAllEnum = ((ACTION[])System.Enum.GetValues(typeof(ACTION)));
            List<ACTION> vFilter = new List<ACTION>(vAllEnum);
            vFilter.Remove(ACTION.All);
            m_vAllAction = vFilter.ToArray();
        }

        return m_vAllAction;
    }
}
