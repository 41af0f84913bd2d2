/*
 * When StartPos is assigned, the box collider is made a trigger, and every object entering it is
 * moved to StartPos's position.
 */
using UnityEngine;
 
 
[RequireComponent(typeof(BoxCollider))]
public class WalkLoopForEnemyAnimation : MonoBehaviour
{
   public Transform StartPos;

   void Start ()
   {
      if (StartPos != null)
      {
         BoxCollider Collider = GetComponent<BoxCollider>();
         Collider.isTrigger = true;
         
      }
   }
   
   void Update ()
   {
   }
 
   private void OnTriggerEnter (Collider other)
   {
      Debug.Log("Enter!");
      if (StartPos != null)
      {
         other.gameObject.transform.position = StartPos.position;
         
      }
   }
}
