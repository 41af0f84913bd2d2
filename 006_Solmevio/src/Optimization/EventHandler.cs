/*
 * Gives a MonoBehaviour a Notify hook; the barrier variant forwards Notify to a stored delegate
 * along with its stored child object.
 */
using System;
using UnityEngine;

namespace Optimization
{
  public abstract class EventHandler : MonoBehaviour
  {
    public abstract void Notify();
  }

  public class EventHandlerForBarrier : EventHandler {

    public delegate void Handle ( GameObject pGameObject );

    public Handle m_pHandle;
    public GameObject m_pChild;
    public override void Notify()
    {
      m_pHandle ( m_pChild );
    }
  }
}
