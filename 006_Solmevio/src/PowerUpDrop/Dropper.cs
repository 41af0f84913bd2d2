/*
 * Spawns power-up drops while a battle runs. Start is a coroutine that checks battle damage every
 * sleeping interval against Ruller's threshold for the next drop. Once the threshold is passed, it
 * tries random positions until one has no Team2 collider nearby. Each placed drop comes hidden
 * from Assembler, is registered with Ruller and is reported to the server. Its pickup is reported
 * too. Assembler must be set before Start runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PowerUpDrop{
    public class Dropper : DropSystem.IDropper<IEffect> {
        // Constants
        public const float DEFAULT_SLEEPING_TIME   = 1f;
        public const int DEFAULT_MAX_NUM_DROPS_TRIES = 10;

        // Constructors
        public Dropper(float sleepingTime = DEFAULT_SLEEPING_TIME, int maxNumDropsTries = DEFAULT_MAX_NUM_DROPS_TRIES){
            // Negative arguments are ignored, and the defaults of one second and ten tries stay.
            if(sleepingTime >= 0f) {
                m_SleepingTime = sleepingTime;
                m_WaitForSeconds = new WaitForSeconds(sleepingTime);
            }
            if(maxNumDropsTries >= 0f) {
                m_MaxNumDropsTries = maxNumDropsTries;
            }
            // Mask with only the Team2 layer bit set, so OverlapSphere sees only those colliders.
            m_EnemyMask = (1 << LayerMask.NameToLayer("Team2"));
            m_ValidRadius = 4f;
        }

        // Methods
        public IEnumerator Start(int numDrops) {
            m_NumDropsSpawned = 0;
            // Ends when the battle stops or numDrops drops have been placed; failed tries do not
            // count.
            while(Engine.IsTheBattleStillHappening() && m_NumDropsSpawned < numDrops) {
                // The threshold depends on the count: drop n is made only once damage exceeds
                // DestructionPercentage(n), checked once per interval.
                if(Engine.GetDamagePercentage() > Ruller.DestructionPercentage(m_NumDropsSpawned)) {
                    this.TryToDrop();
                }
                yield return m_WaitForSeconds;
            }
            yield return null;
        }

        // Properties
        public DropSystem.IAssembler<IEffect> Assembler { get; set; }
        public float SleepingTime { get { return m_SleepingTime; }}
        public int MaxNumDropsTries { get { return m_MaxNumDropsTries; }}

        // ----- Private fields -----

        private float m_SleepingTime               = DEFAULT_SLEEPING_TIME;
        private int m_MaxNumDropsTries             = DEFAULT_MAX_NUM_DROPS_TRIES;
        private float m_ValidRadius;
        private int m_EnemyMask;
        private int m_NumDropsSpawned;
        private WaitForSeconds m_WaitForSeconds;

        // ----- Private methods -----
        private bool TryToDrop() {
            // Takes up to m_MaxNumDropsTries samples per call; if all fail, it returns false and
            // the next interval tries again.
            for(int numTries = 0; numTries < m_MaxNumDropsTries; ++numTries) {
                Vector3 position = this.GetRandomPosition();
                if(this.IsItAvalidDropPosision(position)) {
                    DropSystem.IDrop<IEffect> drop = Assembler.MakeInstance();
                    drop.OnCollectionEvent += OnCollectionEvent;
                    drop.SetPosition(position);
                    drop.SetVisible(false);
                    Ruller.RegisterSpawnedDrop(drop);
                    m_NumDropsSpawned++;
                    ServerSideInterface.Instance.InformAboutDrop(drop);//informa ao servidor a posição do item
                    return true;
                }
            }
            return false;
        }

        private bool IsItAvalidDropPosision(Vector3 position) {
            // A position is valid only when no Team2 collider lies within 4 units.
            return (Physics.OverlapSphere(position, m_ValidRadius, m_EnemyMask).Length == 0)? true: false;
        }
        
        private void OnCollectionEvent(Collider collider, DropSystem.IDrop<IEffect> drop) {
            ServerSideInterface.Instance.InformAboutPickup(drop.Content);//informa ao servidor que o item foi pego
            drop.OnCollectionEvent -= OnCollectionEvent;
        }

        private Vector3 GetRandomPosition() {
            Vector3 up		= BuildingsTileManager.GetInstance().GetLimitPositionMax();
            Vector3 low		= BuildingsTileManager.GetInstance().GetLimitPositionMin();
            // Subtracting low.y lowers the sample by the lower bound, so a sample drawn at low.y
            // ends up at height 0.
            Vector3 position = Helper.RandomInsideCube(low, up) - Vector3.up*low.y;
            return position;
        }
    }
}
