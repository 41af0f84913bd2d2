/*
 * Sales campaign record that adds a banner action with its parameter, banner, popup and button
 * URLs, an integer id and an extra string to AbTestingBase's dates and timed flag. Everything is
 * read-only after construction except Action, Type and the extra.
 */
using UnityEngine;
using System;

namespace Renrenor.ABTesting
{
    public class ABSales : AbTestingBase
    {
        private PromotionsManager.ActionType_e m_eAction = PromotionsManager.ActionType_e.NONE;

        private string m_sBannerPopupURL = string.Empty;
        private string m_sBannerURL = string.Empty;
        private string m_sActionParam = string.Empty;
        private string m_sButtonURL = string.Empty;
        /// <summary>
        /// Stays -1, and the button URL stays empty, when the shorter constructor is used.
        /// </summary>
        private int m_iLokakiID = -1;

        public ABSales(DateTime start, DateTime end, bool bTimed, 
        PromotionsManager.ActionType_e eAction, string sBannerURL, string sActionParam, string sBannerPopupURL) : base (start, end, bTimed)
        {
            m_sBannerPopupURL = sBannerPopupURL;
            m_eAction = eAction;
            m_sBannerURL = sBannerURL;
            m_sActionParam = sActionParam;
        }

        /// <summary>
        /// Runs the shorter constructor first, then adds the button URL and id.
        /// </summary>
        public ABSales(DateTime start, DateTime end, bool bTimed,
            PromotionsManager.ActionType_e eAction, string sBannerURL, string sActionParam, string sBannerPopupURL, 
                string sButtonURL, int sLokakiID) : this(start, end, bTimed, eAction, sBannerURL, sActionParam, sBannerPopupURL)
        {
            m_sButtonURL = sButtonURL;
            m_iLokakiID = sLokakiID;
        }

        public string BannerPopupURL
        {
            get { return m_sBannerPopupURL; }
        }

        public string BannerURL
        {
            get { return m_sBannerURL; }
        }

        public string ActionParam
        {
            get { return m_sActionParam; }
        }

        public string ButtonURL
        {
            get { return m_sButtonURL; }
        }

        public int ILokakiID
        {
            get { return m_iLokakiID; }
        }

        public PromotionsManager.PromoType_e Type { get; set; }

        public PromotionsManager.ActionType_e Action
        {
            get { return m_eAction; }
            set { m_eAction = value; }
        }

        /// <summary>
        /// Null until SetExtra; PromotionsManager fills it from the extra field of json_data.
        /// </summary>
        protected string m_sExtra;

        public void SetExtra(string sExtra) {
            m_sExtra = sExtra;
        }

        public string GetExtra() {
            return m_sExtra;
        }
    }
}
