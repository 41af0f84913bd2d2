/*
 * Reports whether a tutorial is active and can end it. A tutorial counts as running when
 * TutorialBattle says so, or when the TutorialPopup exists and is open. The name check and End
 * both work through that same popup.
 */
using UnityEngine;

public abstract class Tutorial
{
    static public bool IsRunning()
    {
        if(TutorialBattle.IsRunning())
        {
            return true;
        }

        TutorialPopup pTutorialPopup = UIPopupManager.GetPopup<TutorialPopup>(true);
        if(pTutorialPopup == null || pTutorialPopup.IsOpen() == false)
        {
            return false;
        }

        return true ;
    }

    /// <summary>
    /// Compares the popup's current tutorial name with sTutorial, either exactly or, when
    /// bMatchRegex is set, treating sTutorial as a regex pattern. A closed or missing popup, or a
    /// null name, gives false.
    /// </summary>
    static public bool IsRunning(string sTutorial, bool bMatchRegex = false)
    {
        TutorialPopup pTutorialPopup = UIPopupManager.GetPopup<TutorialPopup>(true);
        if(pTutorialPopup == null || pTutorialPopup.IsOpen() == false)
        {
            return false;
        }

        string sName = pTutorialPopup.GetCurrentTutorialName();
        if(sName != null)
        {
            if(bMatchRegex)
            {
                 return System.Text.RegularExpressions.Regex.IsMatch(sName, sTutorial);
            }
            else
            {
                return sTutorial == sName;
            }
        }

        return false ;
    }

    static public void End()
    {
        if(IsRunning() == false)
        {
            return ;
        }

        TutorialPopup pTutorialPopup = UIPopupManager.GetPopup<TutorialPopup>(true);

        if(pTutorialPopup != null)
        {
            pTutorialPopup.Clear();
        }
    }
}
