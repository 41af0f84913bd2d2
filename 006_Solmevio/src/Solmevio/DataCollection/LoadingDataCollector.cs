/*
 * Times loading steps and file downloads reported through RenrenorTriggerManager events, and keeps
 * a running average and a maximum, in seconds, for each step name. Start handlers store
 * realtimeSinceStartup under the step name in m_dictLoadTimes. End handlers take the elapsed time,
 * fold it into m_hashTimeMap and m_dictMaxTimes through CollectLoadEvent, and, for loads, remove
 * the start entry. Init merges the saved file with anything already collected and restores both
 * maps from the result. SerializeData writes the maps back as two-decimal strings under
 * "loading_averages" and "loading_max".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solmevio.DataCollection
{
    public class LoadingDataCollector : DataCollectorBase
    {
        /// <summary>
        /// Of these names, only DOWNLOAD_SETTINGS and DOWNLOAD_BUNDLE are used as keys here; load
        /// events use whatever string the trigger passes.
        /// </summary>
        public enum EventType
        {
            SPLASH,
            DOWNLOAD_SCREEN,
            LOADING_SCREEN,
            LOAD_MYBASE,
            MATCHMAKING, 
            LOAD_REPLAY,
            LOAD_VISITOR,
            RETRIEVE_RESOURCES,
            LOAD_REPLAY_FILE,
            LOAD_MISSION,
            DOWNLOAD_BUNDLE,
            DOWNLOAD_SETTINGS,
            LOADING_TOTAL,
            GAME_STARTUP
        }

        /// <summary>
        /// Name of the last started load; OnLoadEnd falls back to it when the end event's name has
        /// no matching start.
        /// </summary>
        private string m_sCurrentEvent = string.Empty;

        private float m_fTimeStart;
        private float m_fTotalTime;

        /// <summary>
        /// Step name to average time; values are floats when collected live, and may be strings
        /// after a restore.
        /// </summary>
        private Hashtable m_hashTimeMap;
        /// <summary>
        /// Pending start times keyed by step or download name.
        /// </summary>
        private Dictionary<string, float> m_dictLoadTimes;
        /// <summary>
        /// Largest time seen per step name.
        /// </summary>
        private Dictionary<string, float> m_dictMaxTimes;

        private void Awake()
        {
            // Handlers are attached whether or not the collector is enabled; only
            // SetEnabled(false) or destruction detaches them.
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnLoadingStart, OnLoadStart);
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnLoadingEnds, OnLoadEnd);

            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnFileDownloadStart, OnFileDownloadStart);
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnFileDownloadFinish, OnFileDownloadFinish);

            m_dictLoadTimes = new Dictionary<string, float>();
            m_dictMaxTimes = new Dictionary<string, float>();

            m_hashTimeMap = new Hashtable();
        }

        void OnDestroy()
        {
            // Detaches the handlers so later events do not reach this destroyed component.
            UnRegister();
        }

        private void UnRegister()
        {
            RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnLoadingStart, OnLoadStart);
            RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnLoadingEnds, OnLoadEnd);

            RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnFileDownloadStart, OnFileDownloadStart);
            RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnFileDownloadFinish, OnFileDownloadFinish);
        }

        public override void Init()
        {
            if (IsEnabled())
            {
                try
                {
                    Hashtable hashStored = LoadSave();
                    // When the file exists, its averages are blended with the in-memory ones; when
                    // it does not, MergeData returns the current data.
                    hashStored = MergeData(hashStored);

                    if (null != hashStored && hashStored.Count > 0)
                    {
                        if (hashStored.ContainsKey("loading_averages"))
                        {
                            // Replaces the map with the merged averages; a value that is not a
                            // table makes this null, which CollectLoadEvent then only logs.
                            m_hashTimeMap = hashStored["loading_averages"] as Hashtable;
                        }
                        if (hashStored.ContainsKey("loading_max"))
                        {
                            Hashtable hashMax = hashStored["loading_max"] as Hashtable;
                            if(null != hashMax)
                            {
                                foreach (object key in hashMax.Keys)
                                {
                                    // CollectMaxVal keeps the larger of the restored and the
                                    // current maximum.
                                    CollectMaxVal(key.ToString(), Extensions.toFloat(hashMax[key]));
                                }
                            }
                        }

                        Log("Loaded save successfully" + MiniJSON.JsonEncode(m_hashTimeMap));
                    }
                }
                catch(Exception ex)
                {
                    // Any failure while loading or merging is logged, and the current maps are
                    // kept.
                    Debug.LogError("Unable to load persistent data:" + ex.StackTrace);
                }
            }
        }

        public override Hashtable SerializeData()
        {
            // Null until some step has been timed or restored; maxima alone are not reported.
            if (null != m_hashTimeMap && m_hashTimeMap.Count > 0)
            {
                Hashtable htable = new Hashtable();
                Hashtable hashAverage = new Hashtable();
                foreach(var key in m_hashTimeMap.Keys)
                {
                    try
                    {
                        // Values may be floats or strings, so ToString then Parse handles both; a
                        // bad value is logged and skipped.
                        float fTime = float.Parse(m_hashTimeMap[key].ToString());
                        hashAverage[key] = fTime.ToString("0.00");
                    }
                    catch
                    {
                        Debug.LogError("Error adding key for:" + key);
                    }
                }
                
                htable["loading_averages"] = hashAverage;

                Hashtable hashMax = new Hashtable();
                foreach(var key in m_dictMaxTimes.Keys)
                {
                    hashMax[key] = m_dictMaxTimes[key].ToString("0.00");
                }
                htable["loading_max"] = hashMax;

                return htable;
            }

            return null;
        }

        public override int GetDataCollectorType()
        {
            return (int)RenrenorDataCollectType.LOADING;
        }

        public override bool IsEnabled()
        {
            return m_bIsEnabled;
        }

        public override void SetEnabled(bool bEnabled)
        {
            m_bIsEnabled = bEnabled;
            // Disabling detaches the handlers; enabling again does not reattach them.
            if (!bEnabled)
            {
                UnRegister();
            }
        }

        /// <summary>
        /// Averages are combined key by key with equal weight, e.g. stored 4.00 and local 2.00 give
        /// "3.00". Maxima keep the larger value, and keys found only in the file are copied over.
        /// </summary>
        protected override Hashtable MergeData(Hashtable hashToMerge)
        {
            if(null == hashToMerge)
            {
                return SerializeData();
            }

            Hashtable hashStored = SerializeData();
            
            if (null == hashStored)
            {
                hashStored = new Hashtable();
            }

            // The Hashtable indexer returns null for a missing key, so an absent section becomes
            // null here.
            Hashtable storedAverages = hashToMerge["loading_averages"] as Hashtable;
            Hashtable storedMax = hashToMerge["loading_max"] as Hashtable;
            Hashtable localAverages = hashStored.ContainsKey("loading_averages") ? hashStored["loading_averages"] as Hashtable : null;
            Hashtable localMax = hashStored.ContainsKey("loading_max") ? hashStored["loading_max"] as Hashtable : null;

            if (null != storedAverages)
            {
                if (null != localAverages)
                {
                    foreach (object key in storedAverages.Keys)
                    {
                        if (localAverages.ContainsKey(key))
                        {
                            float fStored = Extensions.toFloat(storedAverages[key]);
                            float fLocal = Extensions.toFloat(localAverages[key]);
                            localAverages[key] = ((fStored + fLocal) / 2).ToString("0.00");
                        }
                        else
                        {
                            // Copied as a float rather than a formatted string; SerializeData's
                            // parse accepts either.
                            localAverages[key] = Extensions.toFloat(storedAverages[key]);
                        }
                    }
                    foreach (object key in storedMax.Keys)
                    {
                        if (localMax.ContainsKey(key))
                        {
                            if (Extensions.toFloat(storedMax[key]) > Extensions.toFloat(localMax[key]))
                            {
                                localMax[key] = Extensions.toFloat(storedMax[key]);
                            }
                        }
                        else
                        {
                            localMax[key] = Extensions.toFloat(storedMax[key]);
                        }
                    }

                    hashStored["loading_averages"] = localAverages;
                    hashStored["loading_max"] = localMax;
                }
                else
                {
                    // With no local averages, the file's tables are used as they are.
                    hashStored["loading_averages"] = storedAverages;
                    hashStored["loading_max"] = storedMax;
                }
            }

            return hashStored;
        }

        public override string GetSave()
        {
            Hashtable hash = SerializeData();
            return MiniJSON.JsonEncode(hash);
        }

        public override void ClearSave()
        {
            base.ClearSave();
            // A fresh empty map, rather than null, so CollectLoadEvent keeps recording.
            m_hashTimeMap = new Hashtable();
            m_dictLoadTimes.Clear();
            m_dictMaxTimes.Clear();
            m_sCurrentEvent = string.Empty;
        }

        /// <summary>
        /// Each new time gets half the weight, so this is not a true mean: existing 4 and new 2
        /// give 3, then a new 6 gives 4.5.
        /// </summary>
        private void CollectLoadEvent(string evt, float time)
        {
            if (null != m_hashTimeMap)
            {
                if (m_hashTimeMap.ContainsKey(evt))
                {
                    m_hashTimeMap[evt] = (Extensions.toFloat(m_hashTimeMap[evt]) + time) / 2;
                }
                else
                {
                    m_hashTimeMap[evt] = time;
                }
            }
            else
            {
                // A missing map is logged only in the editor; the maximum is still recorded below.
                if (Application.isEditor)
                {
                    Debug.LogError("The hash wasn't initialized");
                }
            }

            CollectMaxVal(evt, time);
        }

        /// <summary>
        /// The first time for a name is stored as it is; after that, only a larger time replaces
        /// it.
        /// </summary>
        private void CollectMaxVal(string evt, float time)
        {
            if (m_dictMaxTimes.ContainsKey(evt))
            {
                if (time > m_dictMaxTimes[evt])
                {
                    m_dictMaxTimes[evt] = time;
                }
            }
            else
            {
                m_dictMaxTimes.Add(evt, time);
            }
        }

        private void OnLoadStart(RenrenorTriggerEvent evt)
        {
            m_fTimeStart = Time.realtimeSinceStartup;
            string sEvent = evt.GetParam<string>(0);

            if (!string.IsNullOrEmpty(sEvent))
            {
                // Restarting the same name overwrites its earlier start time.
                m_dictLoadTimes[sEvent] = m_fTimeStart;
                m_sCurrentEvent = sEvent;
                Log("OnLoadStart<" + m_sCurrentEvent + ">");
            }
            

        }

        private void OnLoadEnd(RenrenorTriggerEvent evt)
        {
            string sEvent = evt.GetParam<string>(0);

            // Prefers the named event; otherwise closes the last started load, which covers end
            // triggers that carry no name or a name that was never started.
            if (!string.IsNullOrEmpty(sEvent)
                && m_dictLoadTimes.ContainsKey(sEvent))
            {
                float fStart = m_dictLoadTimes[sEvent];
                float fTotalTime = Time.realtimeSinceStartup - fStart;

                Log("OnLoadEnd<" + sEvent + ">:" + fTotalTime);

                CollectLoadEvent(sEvent, fTotalTime);

                m_dictLoadTimes.Remove(sEvent);
            }
            else if (!string.IsNullOrEmpty(m_sCurrentEvent) &&
                     m_dictLoadTimes.ContainsKey(m_sCurrentEvent))
            {
                float fStart = m_dictLoadTimes[m_sCurrentEvent];
                float fTotalTime = Time.realtimeSinceStartup - fStart;

                Log("OnLoadEnd<" + m_sCurrentEvent + ">:" + fTotalTime);

                CollectLoadEvent(m_sCurrentEvent, fTotalTime); 

                m_dictLoadTimes.Remove(m_sCurrentEvent);
                // The current event is cleared only in this fallback branch.
                m_sCurrentEvent = string.Empty;
            }
        }

        private void OnFileDownloadStart(RenrenorTriggerEvent evt)
        {
            if (evt.HasParam<string>(0))
            {
                string sEvent = evt.GetParam<string>(0);
                if (!string.IsNullOrEmpty(sEvent))
                {
                    Log("OnLoadStart<" + sEvent + ">");
                    // Shares the dictionary with load events, so a download with the same name as
                    // a load step overwrites that step's start time.
                    m_dictLoadTimes[sEvent] = Time.realtimeSinceStartup;
                }
            }
        }

        private void OnFileDownloadFinish(RenrenorTriggerEvent evt)
        {
            if (evt.HasParam<string>(0))
            {
                string sEvent = evt.GetParam<string>(0);
                if (!string.IsNullOrEmpty(sEvent))
                {
                    if (m_dictLoadTimes.ContainsKey(sEvent))
                    {
                        float fTotalTime = Time.realtimeSinceStartup - m_dictLoadTimes[sEvent];

                        // "xml" matches in any case, "bundles" only exactly; both map to enum
                        // names, and any other download keeps its own name.
                        if (sEvent.ToLower() == "xml")
                        {
                            CollectLoadEvent(EventType.DOWNLOAD_SETTINGS.ToString(), fTotalTime);
                        }
                        else if (sEvent == "bundles")
                        {
                            CollectLoadEvent(EventType.DOWNLOAD_BUNDLE.ToString(), fTotalTime);
                        }
                        else
                        {
                            CollectLoadEvent(sEvent, fTotalTime);
                        }

                        Log("OnLoadEnd<" + sEvent + ">:" + fTotalTime);
                    }
                }
            }
        }
    }
}
