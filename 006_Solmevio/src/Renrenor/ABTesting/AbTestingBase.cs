/*
 * Base for campaign records, holding a start date, an end date and a timed flag. Both dates are
 * nullable although the constructor always sets them, and the setters can clear them to null.
 */
using UnityEngine;
using System;

namespace Renrenor.ABTesting
{
    public abstract class AbTestingBase
    {
        DateTime? m_dateStartDate;
        DateTime? m_dateEndDate;

        bool m_bTimed = false;

        public AbTestingBase(DateTime start, DateTime end, bool bTimed)
        {
            m_dateEndDate = end;
            m_dateStartDate = start;
            m_bTimed = bTimed;
        }

        public DateTime? StartDate
        {
            get { return m_dateStartDate; }
            set { m_dateStartDate = value; }
        }

        public DateTime? EndDate
        {
            get { return m_dateEndDate; }
            set { m_dateEndDate = value; }
        }

        public bool IsTimed
        {
            get { return m_bTimed; }
        }
    }
}
