/*
 * Counts crashes as launches that follow a run which never reached OnApplicationQuit. Awake reads
 * a PlayerPrefs flag left by the previous run and then sets it to false, and OnApplicationQuit
 * sets it to true, so only a normal quit leaves it true for the next launch. Init adds the saved
 * count, and SerializeData reports the total as "crash_count".
 */
using System;
using System.Collections;
using UnityEngine;

namespace Solmevio.DataCollection
{
    [RequireComponent(typeof(DataCollectorManager))]
    public class ExceptionsCollector : DataCollectorBase
    {
        private DateTime m_dateLastSend;
        private int m_iFailCloseCount;
        private bool m_bClosedPropertly = true;

        private const string FINISHED_CLOSING_KEY = "FinishedClosing";
        private const string PREVIOUS_CRASH_REPORT_KEY = "PreviousCrashReport";

        private void Awake()
        {
            // On the first launch the key is absent, so nothing is counted. If the last run was
            // killed, the flag is still false and the count goes up by 1.
            if (PlayerPrefs.HasKey(FINISHED_CLOSING_KEY))
            {
                bool bFinished = PlayerPrefsX.GetBool(FINISHED_CLOSING_KEY);
                if (!bFinished)
                {
                    m_iFailCloseCount++;
                }
            }

            // The flag stays false for the whole run, so a crash before quitting is seen at the
            // next Awake.
            PlayerPrefsX.SetBool(FINISHED_CLOSING_KEY, false);
        }

        void OnApplicationQuit()
        {
            PlayerPrefsX.SetBool(FINISHED_CLOSING_KEY, true);
        }

        public override int GetDataCollectorType()
        {
            return (int)RenrenorDataCollectType.EXCEPTIONS;
        }

        public override Hashtable SerializeData()
        {
            Hashtable htable = new Hashtable();
            htable["crash_count"] = m_iFailCloseCount;

            return htable;
        }

        protected override Hashtable MergeData(Hashtable hashToMerge)
        {
            // Ignores its argument and rereads the file instead. Example: stored 3, and Awake
            // found one crash, so Init left the field at 4; the result is max(4, 3) = 4.
            Hashtable newHash = SerializeData();
            Hashtable hashStored = LoadSave();
            string sKey = "crash_count";

            if (hashStored != null && hashStored.Contains(sKey))
            {
                int nStoredCount = 0;
                int nDeviceCount = m_iFailCloseCount;

                if(newHash.ContainsKey(sKey))
                {
                    // newHash always holds the key, because SerializeData sets it, so the stored
                    // value is always parsed here.
                    nStoredCount = int.Parse(hashStored[sKey].ToString());
                }

                // Init has already added the stored count into m_iFailCloseCount.
                newHash[sKey] = System.Math.Max(nDeviceCount, nStoredCount);
            }

            return newHash;
        }

        public override void Init()
        {
            Hashtable hashStored = LoadSave();
            if (hashStored != null && hashStored.Count > 0)
            {
                if (hashStored.ContainsKey("crash_count"))
                {
                    int iCrashCount = int.Parse(hashStored["crash_count"].ToString());
                    // Added to whatever Awake already counted rather than replacing it.
                    m_iFailCloseCount += iCrashCount;
                }
            }
        }
    }
}
