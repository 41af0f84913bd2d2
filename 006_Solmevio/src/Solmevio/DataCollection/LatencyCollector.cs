/*
 * Measures round-trip latency by timing WebServiceHandler.TestLatency calls from a coroutine, and
 * keeps recent results in a bounded queue. m_fTimeStart doubles as a busy flag: -1 means no test
 * is pending, and any other value is the start time the callback subtracts from. Init restores a
 * saved session as one averaged sample plus two saved averages, then starts pinging at the
 * server-defined interval. SerializeData reports the samples, their mean, and a request latency
 * that blends the saved value with WebServiceScript's live average; MergeData blends in the file's
 * contents instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Solmevio.DataCollection
{
    public class LatencyCollector : DataCollectorBase
    {
        Queue<float> m_queueSamples;
        /// <summary>
        /// Queue cap; the 26th sample pushes out the oldest.
        /// </summary>
        int MAX_SAMPLES = 25;

        float m_fTimeStart;
        /// <summary>
        /// Saved request-latency average in milliseconds, blended into SerializeData's output.
        /// </summary>
        float m_fRequestsAvarage;
        /// <summary>
        /// Saved average latency, used only when MergeData blends with the file.
        /// </summary>
        float m_fAverageLatency;

        int m_iTimeBetweenPings = 5;

        void Awake()
        {
            // -1 lets the first coroutine tick start a test; the queue is created here because
            // Init and CollectLatencyData both use it.
            m_fTimeStart = -1;
            m_queueSamples = new Queue<float>();
        }

        public override int GetDataCollectorType()
        {
            return (int)RenrenorDataCollectType.LATENCY;
        }

        public override void Init()
        {
            if (IsEnabled())
            {
                Hashtable hashStored = LoadSave();
                if (null != hashStored && hashStored.ContainsKey("samples"))
                {
                    // Samples are stored as a JSON string inside the JSON object, so they are
                    // decoded a second time.
                    var arrayStored = MiniJSON.JsonDecode(hashStored["samples"].ToString()) as ArrayList;
                    if (null != arrayStored)
                    {
                        List<float> arrTemp = new List<float>();

                        for (int i = 0; i < arrayStored.Count; i++)
                        {
                            arrTemp.Add(Extensions.toFloat(arrayStored[i]));
                        }

                        // The whole saved list collapses into one sample, its mean, e.g. [100,
                        // 200, 300] gives 200; an empty list gives 0/0, which is NaN.
                        m_queueSamples.Enqueue(arrTemp.Sum() / arrTemp.Count);
                    }

                    m_fAverageLatency = Extensions.toFloat(hashStored["average_latency"]);
                    m_fRequestsAvarage = Extensions.toFloat(hashStored["average_request_latency"]);
                }
                m_iTimeBetweenPings = WebServiceHandler.ServerDefs.GetLatencyTestTimeInterval(m_iTimeBetweenPings);
                StartCoroutine(_CollectLatency());
            }
        }

        /// <summary>
        /// Ignores its argument and rereads the file. Samples become the live queue plus the file's
        /// mean. Each average is blended when both values are positive, takes whichever one is
        /// positive otherwise, and is 0 when neither is.
        /// </summary>
        protected override Hashtable MergeData(Hashtable hashToMerge)
        {
            Hashtable hashToSave = SerializeData();
            Hashtable hashStored = LoadSave();

            if (null != hashStored && hashStored.Count > 0)
            {
                // SerializeData is null when there are no live samples yet.
                if(null == hashToSave)
                {
                    hashToSave = new Hashtable();
                }
                
                string sKey = "samples";
                if(hashStored.ContainsKey(sKey))
                {
                    var arrayStored = MiniJSON.JsonDecode(hashStored[sKey].ToString()) as ArrayList;
                    if (null != arrayStored)
                    {
                        List<float> arrTemp = new List<float>();

                        for (int i = 0; i < arrayStored.Count; i++)
                        {
                            arrTemp.Add(Extensions.toFloat(arrayStored[i]));
                        }

                        // Copy, so the live queue is left unchanged.
                        Queue<float> queueMerged = new Queue<float>(m_queueSamples);
                        queueMerged.Enqueue(arrTemp.Sum() / arrTemp.Count);

                        // One sample was added to a queue capped at 25, so one dequeue is enough.
                        if (queueMerged.Count > MAX_SAMPLES)
                        {
                            queueMerged.Dequeue();
                        }

                        // These floats are encoded unrounded, unlike the "n0" strings that
                        // SerializeData writes.
                        hashToSave[sKey] = MiniJSON.JsonEncode(queueMerged.ToArray());
                    }
                }

                sKey = "average_latency";
                if (hashStored.ContainsKey(sKey))
                {
                    float fLatency = Extensions.toFloat(hashStored[sKey]);
                    // Example: stored 120 and current 80 give 100; stored 120 and current 0 give
                    // 120.
                    if(fLatency > 0 && m_fAverageLatency > 0)
                    {
                        hashToSave[sKey] = (fLatency + m_fAverageLatency) / 2;
                    }
                    else if (fLatency > 0)
                    {
                        hashToSave[sKey] = fLatency;
                    }
                    else if (m_fAverageLatency > 0)
                    {
                        hashToSave[sKey] = m_fAverageLatency;
                    }
                    else
                    {
                        hashToSave[sKey] = 0;
                    }
                }

                sKey = "average_request_latency";
                if (hashStored.ContainsKey(sKey))
                {
                    float fLatency = Extensions.toFloat(hashStored[sKey]);
                    if (fLatency > 0 && m_fRequestsAvarage > 0)
                    {
                        hashToSave[sKey] = (fLatency + m_fRequestsAvarage) / 2;
                    }
                    else if (fLatency > 0)
                    {
                        hashToSave[sKey] = fLatency;
                    }
                    else if (m_fRequestsAvarage > 0)
                    {
                        hashToSave[sKey] = m_fRequestsAvarage;
                    }
                    else
                    {
                        hashToSave[sKey] = 0;
                    }
                }
            }

            return hashToSave;
        }

        public override Hashtable SerializeData()
        {
            // Nothing is reported before the first ping returns or a save is restored.
            if (null != m_queueSamples && m_queueSamples.Count > 0)
            {
                Hashtable htable = new Hashtable();
                List<string> lSamples = new List<string>();

                foreach (var fSample in m_queueSamples)
                {
                    // "n0" rounds to a whole number with group separators in the current culture,
                    // e.g. 1234.6 becomes "1,235".
                    lSamples.Add(fSample.ToString("n0"));
                }

                htable["samples"] = MiniJSON.JsonEncode(lSamples.ToArray());
                htable["average_latency"] = (m_queueSamples.Sum() / m_queueSamples.Count).ToString("0.00");

                // Scaled by 1000 to match the millisecond samples.
                float fCurrentAverageRequestLatency = WebServiceScript.GetInstance().AvarageRequestTime * 1000;
                // Example: saved 200 and current 100 give 150; with no saved value, the current
                // one is used as is.
                float fAvgAvarageRequestLatency = m_fRequestsAvarage > 0 ? (m_fRequestsAvarage + fCurrentAverageRequestLatency) / 2 : fCurrentAverageRequestLatency;
                htable["average_request_latency"] = fAvgAvarageRequestLatency.ToString("0.00");

                return htable;
            }

            return null;
        }

        public override void SetEnabled(bool bEnabled)
        {
            base.SetEnabled(bEnabled);
            if (!bEnabled)
            {
                StopCoroutine(_CollectLatency());
            }
        }

        IEnumerator _CollectLatency()
        {
            // Runs while enabled: each interval it issues at most one test.
            while (IsEnabled())
            {
                yield return new UnityEngine.WaitForSeconds(m_iTimeBetweenPings);
                // if is not waiting for mercury ack then we're free
                if (m_fTimeStart < 0)
                {
                    // Start time that the callback measures against.
                    m_fTimeStart = UnityEngine.Time.realtimeSinceStartup;

                    WebServiceHandler.GetInstance().TestLatency((int passed, string act, string result, JsonObjectHelper resultJson) =>
                    {
                        // Elapsed real time in milliseconds, from the test being issued to its
                        // callback.
                        CollectLatencyData((UnityEngine.Time.realtimeSinceStartup - m_fTimeStart) * 1000);
                        // Frees the next tick to issue a test; if the callback never comes, no
                        // further test is issued.
                        m_fTimeStart = -1;
                    });
                }
            }
        }

        void CollectLatencyData(float fLatency)
        {
            Log("Collecting Latency:" + fLatency);

            if (null != m_queueSamples)
            {
                m_queueSamples.Enqueue(fLatency);

                // Keeps at most MAX_SAMPLES by dropping the oldest.
                if (m_queueSamples.Count > MAX_SAMPLES)
                {
                    m_queueSamples.Dequeue();
                }
            }
        }
    }
}
