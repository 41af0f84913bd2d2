/*
 * Runs one persistent manager that collects the IDataCollector components on its GameObject,
 * enables those the server lists, has them save, and periodically sends their combined data as a
 * JSON report. Awake builds the collector array and loads the last-send time and renew flag from
 * PlayerPrefs, and Start subscribes to trigger events. When server definitions arrive, collectors
 * are enabled and initialized and the send interval is set; each management load then checks the
 * interval, and pause, quit and restart make collectors save. A send that succeeds clears every
 * collector's saved data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Solmevio.Trigger;
using System;

namespace Solmevio.DataCollection
{
    public class DataCollectorManager : SingletonComponent<DataCollectorManager>
    {
        public const string DATA_COLLECTED_KEY = "DCDataCollectedKey";
        /// <summary>
        /// DATA_LAST_SEND holds a UTC time as yyyy-MM-dd HH:mm:ss text, and RENEW_DATA a bool read
        /// through PlayerPrefsX.
        /// </summary>
        public const string DATA_LAST_SEND = "DCDateLastSendKey";
        public const string RENEW_DATA = "DCRenewData";

        /// <summary>
        /// Rebuilt in Awake from this GameObject's components, so anything assigned in the
        /// Inspector is replaced.
        /// </summary>
        [SerializeField]
        IDataCollector[] m_listDataCollectors;    

        bool m_bSaveData;
        /// <summary>
        /// -1 until server definitions arrive, and CheckSendReport sends only while it is above 0.
        /// </summary>
        int m_iSendTimeInterval = -1;
        DateTime m_dateLastSend;
        bool m_bInitialized;
        bool m_bRenewData;

        /// <summary>
        /// Before base.Awake, and only when no instance is registered yet, another
        /// DataCollectorManager found in the scene is destroyed; FindObjectOfType may return this
        /// one, which the reference check leaves alone.
        /// </summary>
        protected override void Awake()
        {
            if (SingletonComponent<DataCollectorManager>.GetInstance() == null)
            {
                DataCollectorManager pOther = GameObject.FindObjectOfType<DataCollectorManager>();
                if (pOther != null && !object.ReferenceEquals(this, pOther))
                    DestroyImmediate(pOther);
            }

            base.Awake();
            DontDestroyOnLoad(this);

            List<IDataCollector> collectors = new List<IDataCollector>();
            // Getting components by the interface type returns every component implementing
            // IDataCollector.
            Component[] components = gameObject.GetComponents(typeof(IDataCollector));
            foreach (Component comp in components)
            {
                IDataCollector collector = comp as IDataCollector;
                collectors.Add(collector);
            }
            m_listDataCollectors = collectors.ToArray();

            // A first run stores the current UTC time, so the first report waits a full interval.
            if (!PlayerPrefs.HasKey(DATA_LAST_SEND))
                PlayerPrefs.SetString(DATA_LAST_SEND, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
            m_dateLastSend = DateTime.Parse(PlayerPrefs.GetString(DATA_LAST_SEND, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")));
            m_bRenewData = PlayerPrefsX.GetBool(RENEW_DATA, true);
        }

        void Start()
        {
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnGameRestart, DoSave);
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnServerDefsReady, CheckEnableServices, 1);
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnManagementLoadFinished, CheckSendReport);
            // This handler saves only after CheckEnableServices has set m_bInitialized.
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnManagementLoadFinished, (RenrenorTriggerEvent evt) =>
            {
                Log("Management Loaded");
                int playerLevel = evt.GetParam<int>(0);    
                if (m_bInitialized)
                    DoSave();
            });
        }

        void OnApplicationPause(bool bPause)
        {
            try
            {
                if (bPause)
                    DoSave();
            }
            catch
            {
                Log("error while saving[onpause]");
            }
        }

        void OnApplicationQuit()
        {
            try
            {
                DoSave();
            }
            catch 
            {
                Log("error while saving[onquit]");
            }
        }

        void DoSave(RenrenorTriggerEvent evt)
        {
            DoSave();
        }

        /// <summary>
        /// Each enabled collector saves with the negation of m_bRenewData; a failing collector is
        /// logged and the loop goes on.
        /// </summary>
        void DoSave()
        {          
            Hashtable hash = new Hashtable();
            for (int i = 0; i < m_listDataCollectors.Length; i++)
            {
                try
                {
                    if (m_listDataCollectors[i].IsEnabled())
                        m_listDataCollectors[i].Save(!m_bRenewData);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error while saving the report");
                }
            }
        }

        /// <summary>
        /// Each enabled collector with non-empty data adds a key named after its type, holding its
        /// data already encoded as a JSON string, so the outer JSON nests encoded strings. Returns
        /// null when nothing qualifies or anything throws.
        /// </summary>
        string GetReport()
        {
            try
            {
                Hashtable hash = new Hashtable();
                for (int i = 0; i < m_listDataCollectors.Length; i++)
                {
                    if (m_listDataCollectors[i].IsEnabled())
                    {
                        string sDataCollectorType = ((RenrenorDataCollectType)m_listDataCollectors[i].GetDataCollectorType()).ToString();
                        Hashtable hashData = m_listDataCollectors[i].SerializeData();
                        if (hashData != null && hashData.Count > 0)
                            hash[sDataCollectorType] = MiniJSON.JsonEncode(hashData);
                    }
                }
                if (hash.Count > 0)
                    return MiniJSON.JsonEncode(hash);

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 300 is passed as the interval fallback. Listed names that are not
        /// RenrenorDataCollectType members are skipped; Init failures are caught per collector.
        /// </summary>
        void CheckEnableServices(RenrenorTriggerEvent evt)
        {
            try
            {
                m_iSendTimeInterval = WebServiceHandler.GetInstance().m_ServerDefs.GetReportTimeInterval(300);
                string[] enabledCollectors = WebServiceHandler.GetInstance().m_ServerDefs.GetDataCollectorsEnabled();

                List<RenrenorDataCollectType> lEnabledTypes = new List<RenrenorDataCollectType>();
                if (enabledCollectors != null)
                {
                    for (int i = 0; i < enabledCollectors.Length; i++)
                    {
                        if (Enum.IsDefined(typeof(RenrenorDataCollectType), enabledCollectors[i]))
                        {
                            RenrenorDataCollectType type = (RenrenorDataCollectType)Enum.Parse(typeof(RenrenorDataCollectType), enabledCollectors[i]);
                            lEnabledTypes.Add(type);
                        }
                    }
                }

                for (int i = 0; i < m_listDataCollectors.Length; i++)
                {
                    IDataCollector collector = m_listDataCollectors[i];
                    bool bEnabled = lEnabledTypes.Contains((RenrenorDataCollectType)collector.GetDataCollectorType());
                    collector.SetEnabled(bEnabled);
                }

                for (int i = 0; i < m_listDataCollectors.Length; i++)
                {
                    try
                    {
                        if (m_listDataCollectors[i].IsEnabled())
                            m_listDataCollectors[i].Init();
                    }
                    catch (Exception ex)
                    {
                       
                    }
                }
            }
            catch (Exception ex)
            {               
            }          

            // Set even when reading the server definitions throws, so the management-load save
            // runs regardless.
            m_bInitialized = true;
        }

        void CheckSendReport(RenrenorTriggerEvent evt)
        {
            try
            {
                TimeSpan timeSpan = DateTime.UtcNow - m_dateLastSend;
                int intervalSeconds = Convert.ToInt32(timeSpan.TotalSeconds);
                // Elapsed seconds are rounded to an int: with an interval of 300, a gap of 301
                // seconds sends and 300 does not. The in-memory time moves before sending; the
                // stored time moves only in the send callback.
                if (m_iSendTimeInterval > 0 && intervalSeconds > m_iSendTimeInterval)
                {
                    m_dateLastSend = DateTime.UtcNow;
                    SendReport();
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Does nothing when GetReport returns null or empty.
        /// </summary>
        public void SendReport()
        {
            string sReport = GetReport();
            if (!string.IsNullOrEmpty(sReport))
            {
                try
                {
                    Log("Sending Report:" + sReport);
                    WebServiceHandler.GetInstance().SendDataCollectReport(sReport, (passed, act, result, resultJson) =>
                    {
                        // Saved data is cleared for every collector only when passed is 1, but the
                        // stored last-send time below is updated either way.
                        if (passed == 1)
                        {
                            for (int i = 0; i < m_listDataCollectors.Length; i++)
                                m_listDataCollectors[i].ClearSave();
                        }
                        PlayerPrefs.SetString(DATA_LAST_SEND, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                    });
                }
                catch (UnityException ex)
                {
                    Debug.LogError("Error while sending the report:" + ex.StackTrace);
                }
            }
        }

        void Log(string sMsg)
        {
            WW.debug.log(WW.debug.cat.GENERAL, "[DataCollectorManager]:" + sMsg);
        }
    }
}
