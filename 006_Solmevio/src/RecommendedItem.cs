/*
 * Achievement row for recommended entries. Its Collect handler sends the id stored in the pressed
 * button's Data. Its response notifies the achievements popup without marking the row completed.
 */
using UnityEngine;

public class RecommendedItem : AchievementItem
{
    public RecommendedItem()
    {

    }

    /// <summary>
    /// Registers this class's OnClickCollect, so presses use the Data id and the response handler
    /// below.
    /// </summary>
    new public void Start()
    {
        m_btnCollect.SetInputDelegate(OnClickCollect);
    }

    void Update()
    {
    }

    

    #region response handlers
    private void OnCollectRewardResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        bool bSucceed = false;
        if (passed == 0)
        {
            SetCollectEnabled(true);
        }
        else
        {
            AchieveController.GetInstance().OnCollectRewardResponse(passed, act, result, resultJson);
            bSucceed = true;
        }
        // Unlike AchievementItem, success doesn't call SetCompleted. The popup alone decides what
        // happens to the row.
        if (bSucceed)
        {
            AchievementsPopup popupAchieve = UIPopupManager.GetPopup<AchievementsPopup>(false);
            popupAchieve.OnRewardCollected(this);
        }
    }

    /**
	 * OnClickCollect()
	 *  -> Button saves the index of the achieve that caused this event
	 *  
	 * */
     void OnClickCollect(ref POINTER_INFO ptr)
    {
        // The type test guards the cast below. SetId stores the id in Data, so a button never
        // given an id ignores presses.
        if (ptr.evt == Defs.GUI_PRESS_EVENT && ptr.targetObj.Data is int)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);
            if (ShowResourceFull() == false)
            {
                m_btnCollect.SetControlState(UIButton.CONTROL_STATE.DISABLED);
                WebServiceHandler.GetInstance().CollectAchievementReward((int)ptr.targetObj.Data, OnCollectRewardResponse);
            }
        }
    }

    #endregion
}
