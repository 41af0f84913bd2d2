/*
 * Drives a battle's power-up drops: on enable it builds and wires the dropper, assembler and
 * providers and adds a child CoroutineManager. Initialize hands Prepare to Ruller as the callback
 * run when effect data arrives, and Prepare sizes the pool and starts the drop coroutine;
 * CreatePowerUp places one given effect directly and stops that coroutine.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace PowerUpDrop
{
    public class Engine : MonoBehaviour, DropSystem.IEngine
    {
        private CoroutineManager m_CoroutineManager;
        private int m_NumDrops;
        private Dropper m_Dropper;
        private EffectProvider m_EffectProvider;
        private Assembler m_Assembler;
        private DropProvider m_DropProvider;
        Pool m_Pool;
        
        void OnEnable()
        {
            // The null check makes setup run once, so re-enabling keeps the same objects and adds
            // no second CoroutineManager.
            if(m_Dropper == null)
            {
                m_Dropper = new Dropper(1f, 10);
                m_EffectProvider = new EffectProvider();
                m_Assembler = new Assembler();
                m_DropProvider = new DropProvider();
                m_Pool = new Pool();

                gameObject.name = typeof(Engine).ToString();
                gameObject.transform.localPosition = Vector3.zero;
                gameObject.transform.localRotation = Quaternion.identity;

                m_Dropper.Assembler = m_Assembler;
                m_Assembler.ContentProvider = m_EffectProvider;
                m_Assembler.PackageProvider = m_DropProvider;

                GameObject CoroutineManagerGameObject = new GameObject("CoroutineManager");
                CoroutineManagerGameObject.transform.parent = this.gameObject.transform;
                m_CoroutineManager = CoroutineManagerGameObject.AddComponent<CoroutineManager>();
            }
        }

        public void Initialize()
        {
            Ruller.Initialize(Prepare);
        }

        public void Prepare()
        {
            // RandMaxNumDrops also resets Ruller's retrieval cursor to zero, so a run starts from
            // the first received effect; zero drops leaves the pool and coroutine untouched.
            m_NumDrops = Ruller.RandMaxNumDrops;
            if (m_NumDrops <= 0)
            {
                return;
            }

            InitializePool();
            StartToDrop();
        }

        protected void InitializePool()
        {
            if(!m_Pool.IsInitialized)
            {
                const int WANTED_POOL_SIZE = 10;
                // The pool holds at most 10 objects: 3 drops give a pool of 3, 25 drops a pool of
                // 10; later calls keep this first size.
                int iSize = Mathf.Min(WANTED_POOL_SIZE, m_NumDrops);
                m_Pool.Initialize(iSize);

                m_Pool.RootGameObject.transform.parent = gameObject.transform;

                m_DropProvider.Initialize(m_Pool);
            }
        }

        public void StartToDrop()
        {
            StartCoroutine(m_Dropper.Start(m_NumDrops));
        }

        public void ClearCache()
        {
        }

        public static bool IsTheBattleStillHappening()
        {
            return !BattleInspector.GetInstance().IsAlreadyBattleFinished();
        }

        public static float GetDamagePercentage()
        {
            return BattleInspector.GetInstance().GetDamagePercentage();
        }

        public static void CreatePickUpEffect()
        {
        }

        [System.Diagnostics.ConditionalAttribute("DEBUG_DAMAGE_PERCENTAGE_ON")]
        public void InspectDamagePercentage()
        {
            StartCoroutine(Inspect(() => { Debug.Log(string.Format("Destruction percentage = {0}", GetDamagePercentage())); }, 120));
        }

        /// <summary>
        /// Calls Action every sleepTime seconds until duration is used up; 120 with sleepTime 1
        /// makes 120 calls, while zero or negative duration makes none.
        /// </summary>
        public IEnumerator Inspect(System.Action Action, float duration, float sleepTime = 1)
        {
            if (duration < 0 || sleepTime <= 0)
            {
                yield break;
            }

            WaitForSeconds wait = new WaitForSeconds(sleepTime);
            while (0 < duration)
            {
                Action();
                duration -= sleepTime;

                yield return wait;
            }
        }

        public DropSystem.IDrop<IEffect> CreatePowerUp(IEffect pEffect, Vector3 vPos) {
            DropSystem.IDrop<IEffect> pDrop = null;
            // Replaces Ruller's effect list with this one effect, which the content provider then
            // reads through GetRandomEffect.
            Ruller.SetEffect(pEffect);
            InitializePool();

            pDrop = m_Dropper.Assembler.MakeInstance();
            if(pDrop != null) {
                // Dropped with -1f as the first argument at vPos; collecting it finishes the named
                // tutorial step.
                pDrop.DropIt(-1f, vPos);
                pDrop.OnCollectionEvent += (Collider collider, DropSystem.IDrop<IEffect> drop) => {
                    TutorialMisc.Finish(new string[] { "SecondBattle_PowerUpWaitHeroReach" });
                };
            }

            // Registered whether or not pDrop is null.
            Ruller.RegisterSpawnedDrop(pDrop);

            // Stops every coroutine on this component, including the drop run from StartToDrop and
            // any Inspect loop.
            StopAllCoroutines();
            return pDrop;
        }
    }
}
