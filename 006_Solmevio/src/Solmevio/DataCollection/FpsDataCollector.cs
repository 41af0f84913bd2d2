/*
 * Samples frame rate at a fixed interval on a coroutine and keeps a running average of the latest
 * samples, saved as "afps". Init resets the queue and the average, takes the interval from server
 * defs when they are available, restores a saved average, and starts sampling only when enabled.
 * SetEnabled stops the coroutine, or restarts it once Init has created the queue. SerializeData
 * reports nothing until the average is above zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solmevio.DataCollection
{
    public class FpsDataCollector : DataCollectorBase
    {
        const int MAX_SAMPLES = 10;
        const string SAVE_KEY = "FpsCollectSaveKey";

        private Queue<float> m_queueSamples;
        private float m_fAvarageFps;
        /// <summary>
        /// Seconds between samples; 5 unless the server defs supply another value.
        /// </summary>
        private int m_iTimeBetweenFPSUpdates = 5;
        private Coroutine m_collectRoutine;

        private void Start()
        {
        }

        void OnDestroy()
        {
            StopAllCoroutines();
        }


        public override int GetDataCollectorType()
        {
            return (int)RenrenorDataCollectType.FPS;
        }

        public override void Init()
        {
            m_fAvarageFps = 0;
            m_queueSamples = new Queue<float>();

            // Both the handler and ServerDefs must exist; otherwise the default interval is kept.
            if (null != WebServiceHandler.GetInstance() && null != WebServiceHandler.ServerDefs)
            {
                m_iTimeBetweenFPSUpdates = WebServiceHandler.ServerDefs.GetFpsDataInterval(m_iTimeBetweenFPSUpdates);
            }

            if (IsEnabled())
            {
                try
                {
                    Hashtable hashStored = LoadSave();
                    if (null != hashStored)
                    {
                        // The saved value is the two-decimal string written by SerializeData.
                        m_fAvarageFps = float.Parse(hashStored["afps"].ToString());
                    }
                }
                catch (KeyNotFoundException)
                {
                    m_fAvarageFps = 0;
                }

                // The collecting of fps is frame based, so we need to call it as a coroutine        
                m_collectRoutine = StartCoroutine(_CollectFPS());
            }
        }

        public override Hashtable SerializeData()
        {
            // The average is zero before the first sample or restore, so nothing is reported then.
            if (m_fAvarageFps <= 0)
            {
                return null;
            }

            Hashtable htable = new Hashtable();
            htable["afps"] = m_fAvarageFps.ToString("0.00");
            return htable;
        }

        public override bool IsEnabled()
        {
            return m_bIsEnabled;
        }

        public override void SetEnabled(bool bEnabled)
        {
            m_bIsEnabled = bEnabled;
            if (!bEnabled)
            {
                if (null != m_collectRoutine)
                {
                    StopCoroutine(m_collectRoutine);
                    m_collectRoutine = null;
                }
            }
            else if (null == m_collectRoutine && null != m_queueSamples)
            {
                m_collectRoutine = StartCoroutine(_CollectFPS());
            }
        }

        /// <summary>
        /// With an incoming "afps", the current and incoming averages get equal weight, e.g. 50 and
        /// 30 give 40, and the result is also queued as a sample.
        /// </summary>
        protected override Hashtable MergeData(Hashtable hashToMerge)
        {

            if (hashToMerge == null)
            {
                return SerializeData();
            }

            Hashtable hashStored = SerializeData();

            if (hashToMerge.ContainsKey("afps"))
            {
                float value = float.Parse(hashToMerge["afps"].ToString());

                float avFps = (m_fAvarageFps + value) / 2;
                m_fAvarageFps = avFps;
                m_queueSamples.Enqueue(avFps);

                hashStored["afps"] = avFps.ToString("0.00");
            }
            
            return hashStored;
            
        }
        
        /// <summary>
        /// The average includes the new sample before trimming, so it can span MAX_SAMPLES + 1
        /// values: with 10 queued, the 11th is averaged in, then the oldest is dropped.
        /// </summary>
        void CollectFps(float fps)
        {
            m_queueSamples.Enqueue(fps);

            float totalFps = m_queueSamples.Sum();
            m_fAvarageFps = totalFps / m_queueSamples.Count;

            if (m_queueSamples.Count > MAX_SAMPLES)
            {
                m_queueSamples.Dequeue();
            }
        }

        IEnumerator _CollectFPS()
        {
           
            // The loop ends once the GameObject is inactive in the hierarchy.
            while (gameObject.activeInHierarchy)
            {
                yield return new WaitForSeconds(m_iTimeBetweenFPSUpdates);

                if (!GameModeChanger.GetInstance().IsLoadingLevel())
                {
                    // Instant rate of the current frame, e.g. a deltaTime of 0.02 gives 50; no
                    // sample is taken while a level is loading.
                    CollectFps(1 / Time.deltaTime);
                }
            }
        }
    }
}
