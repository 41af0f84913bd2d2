/*
 * Reports connection errors and request totals by adding counts restored from a save file to the
 * live ErrorCount and RequestCount kept by WebServiceScript. Init reads the saved "error_count"
 * and "total_requests" into the two int fields, and only does so when enabled; every later read
 * adds the live values on top, so these fields hold only restored or merged totals. GetSave always
 * writes both counts, while SerializeData reports nothing unless some error exists. ClearSave
 * deletes the file through the base class and zeroes both fields.
 */
using System;
using System.Collections;

namespace Solmevio.DataCollection
{
    public class ConnectionErrorCollector : DataCollectorBase
    {
        private bool m_bRegistered;
        private int m_iErrorCount;
        private int m_iTotalRequest;
        private float threshold = 0.05f;

        private void Start()
        {
            m_iErrorCount = 0;
            m_iTotalRequest = 0;
        }

        public override void Init()
        {
            vp = DateTime.UtcNow;

            if (IsEnabled())
            {
                Hashtable hashStored = LoadSave();
                if (hashStored != null)
                {
                    if (hashStored.ContainsKey("error_count"))
                    {
                        // A stored value that is not an integer makes int.Parse throw out of Init,
                        // since nothing here catches it.
                        int iError = int.Parse(hashStored["error_count"].ToString());
                        m_iErrorCount = iError;
                    }

                    if (hashStored.ContainsKey("total_requests"))
                    {
                        int iTotalRequests = int.Parse(hashStored["total_requests"].ToString());
                        m_iTotalRequest = iTotalRequests;
                    }
                }
            }
        }

        public override Hashtable SerializeData()
        {
            // Returns null when neither the saved nor the live counts hold an error, so a run with
            // requests but no errors reports nothing.
            if (m_iErrorCount + WebServiceScript.GetInstance().ErrorCount > 0)
            {
                return GetCounts();
            }
             
            return null;
        }

        /// <summary>
        /// The saved-plus-live counts, errors or not.
        /// </summary>
        private Hashtable GetCounts()
        {
            Hashtable htable = new Hashtable();
            // Saved plus live, e.g. 2 saved errors and 3 live errors give 5.
            htable["error_count"] = m_iErrorCount + WebServiceScript.GetInstance().ErrorCount;
            htable["total_requests"] = m_iTotalRequest + WebServiceScript.GetInstance().RequestCount;

            return htable;
        }

        public override int GetDataCollectorType()
        {
            return (int)RenrenorDataCollectType.ERROR_CONNECTION;
        }

        public override bool IsEnabled()
        {
            return m_bIsEnabled;
        }

        public override void SetEnabled(bool bEnabled)
        {
            m_bIsEnabled = bEnabled;
        }

        /// <summary>
        /// With no incoming table this is just SerializeData. Otherwise the incoming counts are
        /// added into the fields for good, so merging the same table twice counts it twice.
        /// Example: field 2, live 3, incoming 4 leaves the field at 6 and reports 9.
        /// </summary>
        protected override Hashtable MergeData(Hashtable hashToMerge)
        {
            if (hashToMerge == null)
            {
                return SerializeData();
            }

            Hashtable hashStored = SerializeData();
            if (hashStored == null)
            {
                // SerializeData gives null when there are no errors, so a fresh table is needed;
                // then "total_requests" appears only if the incoming table has it.
                hashStored = new Hashtable();
            }

            if (hashToMerge.ContainsKey("error_count"))
            {
                int iError = int.Parse(hashToMerge["error_count"].ToString());
                m_iErrorCount += iError;
                hashStored["error_count"] = m_iErrorCount + WebServiceScript.GetInstance().ErrorCount;
            }
            
            if (hashToMerge.ContainsKey("total_requests"))
            {
                int iTotalRequests = int.Parse(hashToMerge["total_requests"].ToString());
                m_iTotalRequest += iTotalRequests;
                hashStored["total_requests"] = m_iTotalRequest + WebServiceScript.GetInstance().RequestCount;
            }
            return hashStored;
        }

        public override string GetSave()
        {
            // Uses GetCounts rather than SerializeData so request totals are still saved in a run
            // with no errors.
            return MiniJSON.JsonEncode(GetCounts());
        }

        public override void ClearSave()
        {
            // Zeroing the fields keeps the next GetSave from writing the old totals back; the live
            // counts in WebServiceScript are not reset here.
            base.ClearSave();
            m_iErrorCount = 0;
            m_iTotalRequest = 0;
        }
    }
}
