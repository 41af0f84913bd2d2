/*
 * Campaign record that adds nothing to AbTestingBase beyond passing start, end and timed flag.
 */
using UnityEngine;
using System;

namespace Renrenor.ABTesting
{
    public class ABBalance : AbTestingBase
    {
        public ABBalance(DateTime start, DateTime end, bool bTimed) : base (start, end, bTimed)
        {

        }
    }
}
