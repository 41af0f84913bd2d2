/*
 * Lets the player enter a gift code, sends it to the web service, and shows either the granted
 * reward or an error code in the same popup. Open starts on the entry screen. The redeem press
 * calls the service, and its callback stores the reward, overwrites the matching player balance
 * with the server's total and switches to the result screen. The green button is shared by both
 * screens and rebound between them. On a valid result, pressing OK plays a particle flight from
 * the reward icon to the matching resource counter before closing.
 */
using UnityEngine;
using System.Collections;

public class RedeemPopup : DorvenexPopupBase
{
    /// <summary>
    /// The declaration order differs from the indices used by GetRewardType and GetRewardIndex (OIL
    /// is second here but index 2 there), so convert with those methods rather than by casting.
    /// </summary>
    public enum REWARD_TYPE {
        CRYSTAL,
        OIL,
        THORIUM,
        WORKER,
        SUGAR
    };

    [SerializeField]
    private GameObject m_gCongratulationsScreen;

    [SerializeField]
    private GameObject m_gEnterCodeScreen;

    [SerializeField]
    private GameObject m_gValidCode;

    [SerializeField]
    private GameObject m_gInvalidCode;

    [SerializeField]
    private UITextField m_textfieldCode;

    [SerializeField]
    private UIButton m_btnGreenButton;
    
    [SerializeField]
    private UIButton m_btnRedButton;

    [SerializeField]
    private UIContainer m_pButtonsContainer;

    [SerializeField]
    private UIContainer m_pRewardContainer;

    [SerializeField]
    private SpriteText m_lblRewardAmount;

    [SerializeField]
    private SpriteText m_lblGreenButtonLabel;

    [SerializeField]
    private SpriteText m_lblErrorMessage;

    [SerializeField]
    private UISimpleSprite m_imgRewardIcon;

    [SerializeField]
    private ResourceEmitter m_pResourceEmitter;


    /// <summary>
    /// Filled from the server's failure result before ShowCodeResult(false) writes it into the
    /// error message.
    /// </summary>
    private int m_iErrorCode;
    private int m_iRewardAmount;
    private REWARD_TYPE m_eRewardType;
    /// <summary>
    /// Set by ShowCodeResult and read by OnClickOk to decide whether closing plays the reward
    /// animation.
    /// </summary>
    private bool m_bIsRedeemCodeValid;

    //ANIMATION_INFO
    private GameObject m_pPainelResourcePosition;
    private RESOURCE_TYPE m_eResourceType; 
    private int m_iPlayerResourceAmount;


    public override void Open()
    {
        base.Open();
        // Every open starts on the code-entry screen with an empty field, whatever the previous
        // result was.
        ShowEnterCode();
    }
    
    private void OnClickRedeem(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            // The entered text goes to the server as typed; the popup stays on the entry screen
            // until OnCodeValidationComplete switches it to the result screen.
            WebServiceHandler.GetInstance().RedeemGiftCode(m_textfieldCode.text, new WebServiceScript.ResultHandler(OnCodeValidationComplete));
        }
    }

    private void OnClickOk(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            // Invalid results close without the collect sound or particles.
            if (m_bIsRedeemCodeValid)
            {
                DoGetRewardAnimation();
            }

            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            Close();
        }
    }

    private void SetRewardAmount(int iAmount)
    {
        m_iRewardAmount = iAmount;
        m_lblRewardAmount.Text = UtilityScript.ThousandFormat(iAmount);
    }

    private void SetRewardIcon()
    {
        m_imgRewardIcon.SetState(GetRewardIndex(m_eRewardType));
    }

    private void ShowEnterCode()
    {
        m_gCongratulationsScreen.SetActive(false);
        m_gEnterCodeScreen.SetActive(true);

        m_textfieldCode.Text = string.Empty;
        m_btnRedButton.gameObject.SetActive(true);
        // The button row is laid out again after the red button is shown, so the two buttons are
        // positioned together.
        m_pButtonsContainer.UpdatePosition();

        // The same green button serves both screens; its delegate and label are swapped here and
        // in ShowCodeResult, so a press always reaches the handler of the screen currently shown.
        m_btnGreenButton.SetInputDelegate(OnClickRedeem);
        m_lblGreenButtonLabel.Text = Lokaki.GetText("getitem");
    }

    private void ShowCodeResult(bool bIsValid)
    {
        m_bIsRedeemCodeValid = bIsValid;

        m_gCongratulationsScreen.SetActive(true);
        m_gEnterCodeScreen.SetActive(false);

        m_btnRedButton.gameObject.SetActive(false);
        m_pButtonsContainer.UpdatePosition();

        m_btnGreenButton.SetInputDelegate(OnClickOk);
        m_lblGreenButtonLabel.Text = Lokaki.GetText("ok");

        if (bIsValid)
        {
            m_gInvalidCode.SetActive(false);
            m_gValidCode.SetActive(true);

            SetRewardIcon();
            // This must run after OnCodeValidationComplete has stored the reward type and set the
            // player balance, because it reads both.
            PrepareRewardAnimation();
            m_pRewardContainer.UpdatePosition();
        }
        else
        {
            m_gInvalidCode.SetActive(true);
            m_gValidCode.SetActive(false);

            // Example: a failure result of "12" makes the <Value> placeholder in the localized
            // text read 12.
            m_lblErrorMessage.Text = Lokaki.GetText("code_error_info").Replace("<Value>", m_iErrorCode.ToString());
        }
    }

    void OnCodeValidationComplete(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == (int)EServiceResponseFlag.Failure)
        {
            // On failure the result string itself is parsed as the numeric error code.
            m_iErrorCode = int.Parse(result);
            ShowCodeResult(false);
        }
        else
        {
            Hashtable data = resultJson.GetHastable("result");

            SetRewardAmount(int.Parse(data["reward_amount"].ToString()));
            // Each branch overwrites one balance with the server's new total instead of adding the
            // reward amount; SUGAR sets trophies and WORKER sets no balance here.
            m_eRewardType = GetRewardType(int.Parse(data["reward_type"].ToString()));

            if (m_eRewardType == REWARD_TYPE.CRYSTAL)
            {
                Player.GetInstance().GetData().SetCash(int.Parse(data["preemium"].ToString()));
            }
            else if (m_eRewardType == REWARD_TYPE.THORIUM)
            {
                Player.GetInstance().GetData().SetThorium(int.Parse(data["gold"].ToString()));
            }
            else if (m_eRewardType == REWARD_TYPE.OIL)
            {
                Player.GetInstance().GetData().SetNano(int.Parse(data["elixir"].ToString()));
            }
            else if (m_eRewardType == REWARD_TYPE.SUGAR)
            {
                Player.GetInstance().GetData().SetTrophies(int.Parse(data["trophies"].ToString()));
            }

            ShowCodeResult(true);
        }
    }


    /// <summary>
    /// Only CRYSTAL, THORIUM and OIL get a counter target, while WORKER and SUGAR fall into the
    /// else branch. Because this runs after the balance was set, the stored amount already includes
    /// the reward.
    /// </summary>
    private void PrepareRewardAnimation()
    {
        if (m_eRewardType == REWARD_TYPE.CRYSTAL)
        {
            m_pPainelResourcePosition = PanelControllerBase.GetPanel<ManagementMenu>().GetCashPosition();
            m_eResourceType = RESOURCE_TYPE.Cash;
            m_iPlayerResourceAmount = Player.GetInstance().GetData().GetCash();
        }
        else if (m_eRewardType == REWARD_TYPE.THORIUM)
        {
            m_pPainelResourcePosition = PanelControllerBase.GetPanel<ManagementMenu>().GetIconThorium().gameObject;
            m_eResourceType = RESOURCE_TYPE.Thorium;
            m_iPlayerResourceAmount = Player.GetInstance().GetData().GetThorium();
        }
        else if (m_eRewardType == REWARD_TYPE.OIL)
        {
            m_pPainelResourcePosition = PanelControllerBase.GetPanel<ManagementMenu>().GetIconNano().gameObject;
            m_eResourceType = RESOURCE_TYPE.Nano;
            m_iPlayerResourceAmount = Player.GetInstance().GetData().GetNano();
        }
        else
        {
            m_pPainelResourcePosition = null;
            m_eResourceType = RESOURCE_TYPE.Undefined;
            m_iPlayerResourceAmount = 0;
        }
    }

    private void DoGetRewardAnimation()
    {
        VelsaniaAudioList.GetInstance().Play("UI_Collect_Reward");
        m_pResourceEmitter.SetEmitter(m_imgRewardIcon.gameObject);

        if (m_pPainelResourcePosition != null)
        {
            // If the stored balance is 0, float division gives infinity and the Min below clamps
            // it to the full 10 particles.
            float amount_ratio = ((float)m_iRewardAmount) / ((float)m_iPlayerResourceAmount);

            m_pResourceEmitter.SetResourceTarget(m_pPainelResourcePosition);
            m_pResourceEmitter.SetResourceType(m_eResourceType);
            // The particle count scales with the reward's share of the balance, from 3 to 10. A
            // reward of 500 on a 1000 total gives 0.5, so 5 particles. A reward of 20 on 1000
            // gives 0.02, which rounds to 0 and is raised to 3. A reward equal to the balance
            // gives 10.
            int amount_of_particles = Mathf.RoundToInt(10f * Mathf.Min(1f, amount_ratio));
            amount_of_particles = Mathf.Max(3, amount_of_particles);
            m_pResourceEmitter.StartEmitter(amount_of_particles, m_iRewardAmount);
        }
    }

    private int GetRewardIndex(REWARD_TYPE eRewardType)
    {
        if (eRewardType == REWARD_TYPE.CRYSTAL)
            return 0;
        else if (eRewardType == REWARD_TYPE.THORIUM)
            return 1;
        else if (eRewardType == REWARD_TYPE.OIL)
            return 2;
        else if (eRewardType == REWARD_TYPE.WORKER)
            return 3;
        else if (eRewardType == REWARD_TYPE.SUGAR)
            return 4;

        return 0;
    }

    /// <summary>
    /// Unknown indices fall back to CRYSTAL; GetRewardIndex is the inverse mapping and likewise
    /// defaults to 0.
    /// </summary>
    private REWARD_TYPE GetRewardType(int iIndex)
    {
        if (iIndex == 0)
            return REWARD_TYPE.CRYSTAL;
        else if (iIndex == 1)
            return REWARD_TYPE.THORIUM;
        else if (iIndex == 2)
            return REWARD_TYPE.OIL;
        else if (iIndex == 3)
            return REWARD_TYPE.WORKER;
        else if (iIndex == 4)
            return REWARD_TYPE.SUGAR;
        
        return REWARD_TYPE.CRYSTAL;
    }
}
