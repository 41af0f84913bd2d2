/*
 * Small public actions fired from outside, several of which take animation-event data. They shake
 * the player camera, play a taunt on the main hall's queen, play an animation on an object found
 * by name and queue a follow-up clip, or set the global time scale. Each action that looks
 * something up does nothing when the lookup fails.
 */
using UnityEngine;
//this scrip is for all the action that happen in the camera
//like shake the camera
public class CameraActions : MonoBehaviour 
{

    public void ActionOverlordYells()
    {
        // Only the first MainHall building is used, and only when its model is a
        // BuildingModelMainHall with a queen.
        BaseBuilding building = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
        if (building != null && building.GetBuildingModel() is BuildingModelMainHall)
        {
            BuildingModelMainHall buildingModel = (BuildingModelMainHall)building.GetBuildingModel();

            if (buildingModel.GetQueen() != null)
            {
                buildingModel.GetQueen().PlayAnimationTaunt();
            }
        }
    }

    public void ActionShake(float fShakeIntensity)
    {
         // Searches the scene on every call, and only the first PlayerCamera found is shaken.
         PlayerCamera camera = FindObjectOfType(typeof(PlayerCamera)) as PlayerCamera;
         if(camera)
         {
             camera.Shake(fShakeIntensity);
         }

    }

    public void ActionAnimateOnce(AnimationEvent pEvent)
    {
        
        // The event's string names the object to animate, and its object reference is cast to an
        // AnimationClip; that clip plays once and Idle is queued after it.
        GameObject objtemp =(GameObject)GameObject.Find(pEvent.stringParameter);
        if (objtemp)
        {
            Animation animator = objtemp.GetComponentInChildren<Animation>();
            if(animator)
            {
                AnimationClip animTemp = (AnimationClip)pEvent.objectReferenceParameter;
                if(animTemp)
                {
                    animator.Play(animTemp.name);
                    animator.PlayQueued("Idle");
                }
             
            }
        }
    }

    public void ActionActivate(GameObject pObjecs)
    {
        
    }

    public void ActionAnimateOnce(string sAnimatorName,string Animation,string AnimationAfter)
    {
        GameObject objtemp = (GameObject)GameObject.Find(sAnimatorName);
        if (objtemp)
        {
            Animation animator = objtemp.GetComponentInChildren<Animation>();
            if (animator)
            {
                animator.Play(Animation);
                // PlayQueued waits for the clip just started, so AnimationAfter follows it.
                animator.PlayQueued(AnimationAfter);
            }
        }
       
    }
    //-- cut scenes --
    //----------------
    public void ActionSetTimeScale(float fTime)
    {
        // Scales all time-based updates globally; for example, 0 pauses them and 1 restores normal
        // speed.
        Time.timeScale = fTime;
    }
}
