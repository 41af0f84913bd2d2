/*
 * Factory that hands out Drop objects from a Pool. MakeInstance takes a pooled GameObject and
 * subscribes to its collection and expiration events. Either event sends the drop back to the
 * pool. Initialize must be given the pool before the first MakeInstance call.
 */
using UnityEngine;
using System.Diagnostics;

namespace PowerUpDrop{
    public class DropProvider: Dorvenex.IFactory<DropSystem.IDrop<IEffect> >, DropSystem.IDropProvider<IEffect> {
        // Methods
        public void Initialize(Pool pool) {
            m_Pool = pool;
        }

        public DropSystem.IDrop<IEffect> MakeInstance() {
            GameObject gameObject = m_Pool.GetAnInstance();
            Drop drop = gameObject.GetComponent<Drop>();
            drop.OnCollectionEvent += OnCollectionEvent;
            drop.OnExpirationEvent += OnExpirationEvent;
            this.ChangeName(gameObject);
            return drop;
        }

        // ----- Private fields -----
        private Pool  		     m_Pool;
        private int              m_Counter;

        // ----- Private methods -----
        private void OnCollectionEvent(Collider collider, DropSystem.IDrop<IEffect> drop) {
            this.RecycleDrop(drop as Drop);
        }

        private void OnExpirationEvent(DropSystem.IDrop<IEffect> drop) {
            this.RecycleDrop(drop as Drop);
        }

        private void RecycleDrop(Drop drop) {
            // Unsubscribing before returning keeps a reused drop from calling this provider once
            // for each earlier use.
            drop.OnCollectionEvent -= OnCollectionEvent;
            drop.OnExpirationEvent -= OnExpirationEvent;
            GameObject gameObject = drop.gameObject;
            m_Pool.ReturnInstance(gameObject);
        }

        [Conditional("DEBUG_ON")] 
        private void ChangeName(GameObject gameObject) {
            // Names run Drop 0, Drop 1 and so on; calls are compiled in only where DEBUG_ON is
            // defined.
            gameObject.name = string.Format("Drop {0}", m_Counter++);
        }
    }
}
