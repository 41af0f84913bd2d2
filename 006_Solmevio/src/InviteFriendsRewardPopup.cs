/// <summary>
/// Popup that shows a friend-invite reward and claims it from the server. The caller sets the
/// invite ID, amount and friend name. Start picks the image from the server's invite reward type,
/// so server settings must be loaded by then. Collect sends the invite ID, and the reply handler
/// credits the server-configured amount and type, then closes. After its shadow fades out, the
/// popup asks InviteFriendsManager to show its reward popup.
/// </summary>
public class InviteFriendsRewardPopup : DorvenexPopupBase
{
    #region Members
    public const string IMAGES_PATH = "";
    [UnityEngine.SerializeField] private SpriteText m_lblRewardAmount;
    [UnityEngine.SerializeField] private SpriteText m_lblDescription;
    [UnityEngine.SerializeField] private SimpleSprite m_imgRewardImage;

    protected int m_iInviteID;
    #endregion
    #region Methods
    protected override void Awake()
    {
        base.Awake();
        m_lblRewardAmount.Text = string.Empty;
        m_lblDescription.Text = string.Empty;
    }

    protected override void Start()
    {
        base.Start();
        SetRewardImage();
    }

    public override void Open()
    {
        base.Open();
    }

    public override bool Close()
    {
        return base.Close();
    }

    protected override void OnShadowFadeOut(EZAnimation anim)
    {
        // The manager call runs after the base fade-out handling, each time this popup's shadow
        // fades out.
        base.OnShadowFadeOut(anim);

        InviteFriendsManager.Instance.ShowRewardPopup();
    }

    public void SetInviteID(int iInviteID)
    {
        m_iInviteID = iInviteID;
    }

    public void SetRewardAmount(int iAmount)
    {
        // A negative amount is shown as 0.
        if(iAmount <0)
            iAmount = 0;

        m_lblRewardAmount.Text = UtilityScript.ThousandFormat(iAmount);
    }

    public void SetFriendName(string sName)
    {
        m_lblDescription.Text = Lokaki.GetText("PopUp_Add_Friend_Info").Replace("<Name>", sName);
    }

    /// <summary>
    /// Cash uses the opened box sprite, Nano uses "Nano" and every other type uses "Thorium", all
    /// loaded from the LoginReward bundle.
    /// </summary>
    protected void SetRewardImage()
    {
        string sPath;
        if(WebServiceHandler.GetInstance().m_ServerDefs.GetInviteFriendRewardType() == RESOURCE_TYPE.Cash)
            sPath = "Sprite_BoxBonusOpened2";
        else if(WebServiceHandler.GetInstance().m_ServerDefs.GetInviteFriendRewardType() == RESOURCE_TYPE.Nano)
            sPath = "Nano";
        else 
            sPath = "Thorium";

        UnityEngine.Texture2D pIconTexture2d =
                    DorvenexBundles.Load<UnityEngine.Texture2D>(DorvenexBundles.BUNDLES.LoginReward, sPath);
        m_imgRewardImage.LoadAssetTexture(sPath, pIconTexture2d);
    }

    protected void OnClickCollect()
    {
        UnityEngine.Debug.Log("Collect button clicked!");
        WebServiceHandler.GetInstance().CollectInviteReward(m_iInviteID, OnValidationComplete);
    }

    protected void OnValidationComplete(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // A nonzero flag means success. The amount and type come from server settings, not from
        // the reply. A type other than Cash, Thorium or Nano credits nothing but still plays the
        // sound.
        if (passed != 0)
        {
            RESOURCE_TYPE eRewardType = WebServiceHandler.GetInstance().m_ServerDefs.GetInviteFriendRewardType();
            int iRewardAmount = WebServiceHandler.GetInstance().m_ServerDefs.GetInviteFriendReward();

            if(eRewardType == RESOURCE_TYPE.Cash)
                Player.GetInstance().GetData().AddCash(iRewardAmount);
            else if(eRewardType == RESOURCE_TYPE.Thorium)
                Player.GetInstance().GetData().AddThorium(iRewardAmount);
            else if(eRewardType == RESOURCE_TYPE.Nano)
                Player.GetInstance().GetData().AddNano(iRewardAmount);

            VelsaniaAudioList.GetInstance().Play("UI_Collect_Reward");
        }

        // The popup closes whether or not the claim passed.
        Close();
    }
    #endregion
}
