/*
 * Handles debug commands typed into chat. OnChatMessage recognises a message starting with "##oc-"
 * or "#oc-", strips the prefix, splits the rest on spaces and passes the first word plus the whole
 * word array to DoAction. DoAction looks the word up in CommandList, a lazily built list pairing
 * names with handlers, and falls back to Dump, which prints every command's help lines. Handlers
 * get the full split array, so sParam[0] is the command name and arguments start at index 1.
 * Component tools hang off one shared GameObject made on demand by TryCreateMain, and results go
 * to chat through PrintOnChat.
 */
using System;
using System.Collections.Generic;
using BridaBex.Data.Leaderboard;
using BridaBex.Social.Chat.Protocol;
using BridaBex.Social.Chat.Protocol.Payloads;
using BridaBex.Wrappers.Util;
using UnityEngine;

public class DebugActivator : SingletonClass<DebugActivator>
{
    /// <summary>
    /// Prefix that marks a chat message as a debug command; OnChatMessage also accepts the shorter
    /// "#oc-" form.
    /// </summary>
    private const string CheatStartChar = "##oc-";

    /// <summary>
    /// Host object for debug components, created by TryCreateMain and searched by AddComponent so
    /// each tool type is attached at most once.
    /// </summary>
    private GameObject m_MainObj;
    private List<DebugCommand> m_pCommandList;

    public List<DebugCommand> CommandList
    {
        get
        {
            if (m_pCommandList == null)
            {
                // Built on first access and then cached, so the quality level and ForceRecord
                // values baked into help strings are those of that moment. Each string after the
                // handler becomes one help line; passing null (tutorial) leaves Info null, so Dump
                // leaves that command out.
                m_pCommandList = new List<DebugCommand>()
                {
                    new DebugCommand("fps", ShowFPS, "Shows FSP"),
                    new DebugCommand("attack", ShowAttack, "Enables UI to attack yourself"),
                    new DebugCommand("info", PrintInfo, "Shows the build info"),
                    new DebugCommand("tutorial", StartTutorial, null),
                    new DebugCommand("quality", SetQuality, "Shows the current quality level [" + RenrenorQualitySettings.QualityLevel + "]", "<int> Change quality level [0 - 5]"),
                    new DebugCommand("visit", VisitPlayer, "<iUserId> Visit the user with id"),
                    new DebugCommand("replay", ShowReplay, "<iReplayId> Watch replay with id"),
                    new DebugCommand("sendlog", SendLogs, "send stored log in ErrorExceptionHandler"),
                    new DebugCommand("debug", RecordLogs, "forces store debug actual[" + ErrorExceptionHandler.ForceRecord + "]"),
                    new DebugCommand("chat", DumpChat, "dump chat info"),
                    new DebugCommand("iap", DumpIAP, "shows available IAP"),
                    new DebugCommand("player", DumpPlayer, "shows player's info"),
                    new DebugCommand("offer", DumpOffers, "shows offers's info"),
                    new DebugCommand("webinbox", DumpWebInboxUrl, "shows WebInbox URL")
                };

                // The eval command is added only if the player's data has the debug tag when the
                // list is first built; a tag gained later does not add it.
                if (Player.GetInstance().GetData().ContainsTag("debug"))
                {
                    m_pCommandList.Add(new DebugCommand("eval", EvalCommand, "<sCommand> calls a custom command"));
                }
            }
            return m_pCommandList;
        }
    }

    public static bool OnChatMessage(string sMessage)
    {
        if (sMessage.StartsWith(CheatStartChar) || sMessage.StartsWith("#oc-"))
        {
            // Replace removes every occurrence of either prefix, not only the leading one. The
            // long prefix goes first because it contains the short one: "##oc-fps" becomes "fps",
            // whereas the reverse order would leave "#fps".
            string sCommand = sMessage.Replace(CheatStartChar, string.Empty).Replace("#oc-", string.Empty);
            // Drops a single leading space so "#oc- fps" also resolves to "fps".
            if (sCommand != null && sCommand.Length > 0 && sCommand[0] == ' ')
            {
                sCommand = sCommand.Substring(1);
            }

            GetInstance().TryCreateMain();

            // Split keeps empty entries, so double spaces give empty arguments; an empty command
            // yields [""], which matches no name and ends in Dump.
            string[] sParams = sCommand.Split(new char[] { ' ' });
            GetInstance().DoAction(sParams[0], sParams);
            // True tells the caller the message was consumed as a command.
            return true;
        }
        return false;
    }

    public void Dump()
    {
        string sDump = "Available keys:";
        // Commands with null Info are skipped; a command with several Info strings, such as
        // quality, gets one line per string.
        for (int i = 0; i < CommandList.Count; i++)
        {
            if (CommandList[i].Info == null)
            {
                continue;
            }

            foreach (string sInfo in CommandList[i].Info)
            {
                sDump += "\n[" + CommandList[i].CommandName + "] " + sInfo;
            }
        }
        PrintOnChat(sDump);
    }

    public void DoAction(string sAction, string[] sParams)
    {
        // The first command whose name matches exactly, case included, runs and the search stops;
        // an unknown name falls through to Dump.
        for (int i = 0; i < CommandList.Count; i++)
        {
            foreach (DebugCommand pCommand in CommandList)
            {
                if (sAction == pCommand.CommandName)
                {
                    pCommand.Action(sParams);
                    return;
                }
            }
        }
        Dump();
    }

    public void TryCreateMain()
    {
        if (m_MainObj == null)
        {
            m_MainObj = new GameObject("GameDebug");
            // Handed to GameRestarter.AddDontDestroy, as GameDebug also does for its own object in
            // Awake.
            GameRestarter.AddDontDestroy(m_MainObj);
        }
    }

    public void ShowFPS(string[] sParam)
    {
        GameDebug pDebug = AddComponent<GameDebug>();
        pDebug.m_DisplayFPS = true;
        pDebug.m_DisplayMemory = false;
        // Any extra argument, as in "fps off", disables the overlay instead; repeated calls reuse
        // the same GameDebug component through AddComponent.
        pDebug.enabled = sParam == null || sParam.Length <= 1;
    }

    public void ShowAttack(string[] sParam)
    {
        AttackMeComp pAttack = AddComponent<AttackMeComp>();
        // Same toggle rule as fps: "attack" enables, "attack off" or any other argument disables.
        pAttack.enabled = sParam.Length <= 1;
    }

    public void ShowToggler(string[] sParam)
    {
        GraphicsTest pTest = AddComponent<GraphicsTest>();
        pTest.enabled = sParam.Length <= 1;
    }

    public void PrintInfo(string[] sParam)
    {
        PrintOnChat(GameInfoPrinter.GetInfoLog());
    }

    public void StartTutorial(string[] sParam)
    {
        TutorialBattle.Initialize(true, false);
    }

    public void SetQuality(string[] sParam)
    {
        // With an argument, parses it, applies it and reports the resulting level; a non-numeric
        // value makes int.Parse throw and prints "Not valid value", as does any exception from
        // SetQualityLevel. Without an argument only the current level is printed.
        if (sParam.Length >= 2)
        {
            try
            {
                int iLevel = int.Parse(sParam[1]);
                GraphicSettings.SetQualityLevel(iLevel);
                PrintOnChat("Quality level: " + RenrenorQualitySettings.QualityLevel);
            }
            catch (Exception)
            {
                PrintOnChat("Not valid value");
            }
        }
        else
        {
            PrintOnChat("Quality level: " + RenrenorQualitySettings.QualityLevel);
        }
    }

    public void VisitPlayer(string[] sParam)
    {
        if (sParam.Length > 1)
        {
            string sUserId = sParam[1];
            int iUserId = -1;
            // TryParse leaves 0 on failure, so a non-numeric, zero or negative id is ignored with
            // no message.
            int.TryParse(sUserId, out iUserId);
            if (iUserId > 0)
            {
                GameModeChanger.GetInstance().LoadVisitor(iUserId);
            }
        }
        else
        {
            Dump();
        }
    }

    public void ShowReplay(string[] sParam)
    {
        if (sParam.Length > 1)
        {
            string sReplayId = sParam[1];
            int iReplayId = -1;
            // Same id handling as VisitPlayer: only a parsed id above zero loads anything.
            int.TryParse(sReplayId, out iReplayId);
            if (iReplayId > 0)
            {
                GameModeChanger.GetInstance().LoadReplay(iReplayId);
            }
        }
        else
        {
            Dump();
        }
    }

    public void SendLogs(string[] sParam)
    {
        ErrorExceptionHandler.SendLog();
    }

    public void RecordLogs(string[] sParam)
    {
        // The flag returned by Record is echoed so the user sees the resulting recording state.
        bool bRecording = ErrorExceptionHandler.Record();
        PrintOnChat("Recording [" + bRecording + "]");
    }

    public void DumpChat(string[] sParam)
    {
        // Prints nothing when chat is disabled, as PrintOnChat would drop it anyway.
        if (InGameChat.IsEnabled())
        {
            PrintOnChat("Dump chat info:\n" + InGameChat.GetInstance().DumpRooms("\n- "));
        }
    }

    public void DumpIAP(string[] sParam)
    {
        PrintOnChat("Dump IAP info:\n" + RenrenorDirect.Store.DumpProducts("\n"));
    }

    public void DumpPlayer(string[] sParam)
    {
        PrintOnChat("Player info:\n" + Player.GetInstance().GetData().Dump("\n"));
    }

    public void DumpOffers(string[] sParam)
    {
        PrintOnChat(SingletonClass<OffersManager>.GetInstance().Dump());
    }

    public void DumpWebInboxUrl(string[] sParam)
    {
        PrintOnChat(WebServiceHandler.GetInstance().GetWebInboxUrl(1));
    }

    public void EvalCommand(string[] sParam)
    {
        if (sParam.Length > 1)
        {
            // Rejoins all words and cuts off the command name so the expression keeps its inner
            // spaces: "eval a  b" becomes " a  b" after Substring, then "a  b" after Trim.
            string sCommand = string.Join(" ", sParam);
            sCommand = sCommand.Substring(sParam[0].Length);
            sCommand = sCommand.Trim();

            string sResult = "no result";
            // Timing uses realtimeSinceStartup; the difference times 1000 gives milliseconds, e.g.
            // 0.0025 s prints as 2.5ms. The end time is read after the catch, so failures are
            // timed too.
            float fStartTime = Time.realtimeSinceStartup;
            try
            {
                object pResult = RenrenorEval.Eval(sCommand);
                if (pResult == null)
                {
                    sResult = "null";
                }
                else
                {
                    sResult = pResult.ToString();
                }
            }
            catch (Exception ex)
            {
                // A thrown exception is reported by its message in place of a result.
                sResult = ex.Message;
            }
            float fEndTime = Time.realtimeSinceStartup;

            sResult += "\n(Executed in: " + (fEndTime - fStartTime) * 1000f + "ms)";
            PrintOnChat(sCommand + "\n->" + sResult);
        }
        else
        {
            Dump();
        }
    }

    public static void PrintOnChat(string sString)
    {
        // Text is dropped when in-game chat is off, so printed command output is lost in that
        // case.
        if (!InGameChat.IsEnabled())
        {
            return;
        }

        // Posted as a System message into the current chat channel.
        InGameChat.GetInstance().AddLogMessage("System", "Info", "0:0:0", new InGameChatMessage(sString, "System", -1, 0, 0, -1, 0, 0, 0, -1, -1, 0), InGameChat.GetInstance().CurrentChannel);
    }

    public T AddComponent<T>() where T : Component
    {
        TryCreateMain();

        // Finds an existing component of exactly type T anywhere under the host (subclasses do not
        // match), so repeated commands toggle one instance instead of stacking new ones.
        MonoBehaviour[] pBehaviours = m_MainObj.GetComponentsInChildren<MonoBehaviour>();
        Type pType = typeof(T);
        foreach (MonoBehaviour pBehaviour in pBehaviours)
        {
            if (pBehaviour.GetType() == pType)
            {
                return pBehaviour as T;
            }
        }

        return m_MainObj.AddComponent(pType) as T;
    }

    /// <summary>
    /// Pairs a command word with its handler and the help lines Dump shows; Info may be null.
    /// </summary>
    public class DebugCommand
    {
        public string CommandName;
        public string[] Info;
        public Action<string[]> Action;

        public DebugCommand(string sCommand, Action<string[]> pAction, params string[] sInfo)
        {
            CommandName = sCommand;
            Info = sInfo;
            Action = pAction;
        }
    }
}
