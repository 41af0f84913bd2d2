/*
 * Supplies drop contents by handing out the next effect held by Ruller.
 */
using UnityEngine;

namespace PowerUpDrop
{
    public class EffectProvider : Dorvenex.IFactory<IEffect>, DropSystem.IContentProvider<IEffect>
    {
        public IEffect MakeInstance()
        {
            return Ruller.GetRandomEffect();
        }
    }
}
