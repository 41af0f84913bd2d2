/*
 * Holds one ad event's settings and a record of when ads for that event were shown. It uses these
 * to answer three checks: the daily limit, the cooldown since the last ad, and the cooldown since
 * the ad system started. The record is a linked list with the newest entry first. The constructor
 * loads it from PlayerPrefsX, and each UpdateAdsDisplayedTime call writes it back. The limit and
 * cooldown values start at the defaults below, and AdSystemConfig overwrites them when the XML
 * supplies them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Solmevio.AdSystem.Config
{
    public class AdEvent
    {
        /// <summary>
        /// Suffix of the PlayerPrefsX key. The full key is the event name, a space, then this text,
        /// so each event keeps its own record.
        /// </summary>
        public const string ADS_DISPLAY_COUNT_KEY = "AdsDisplayCount";
        public const int DEFAULT_MAX_ADS_PER_DAY = 100;
        public const float DEFAULT_AD_COOLDOWN = 0.0f; // default no cool down
        public const float DEFAULT_STARTUP_AD_COOLDOWN = 0.0f; // default no startup cool down

        public AdEvent(string sEventName, string sZoneName)
        {
            this.EventName              = sEventName;
            this.ZoneName               = sZoneName;

            this.PlayerTags             = new string[0];
            this.Segments               = new string[0];
            this.MaxAdsPerDay           = DEFAULT_MAX_ADS_PER_DAY;
            this.AdCooldown             = DEFAULT_AD_COOLDOWN;
            this.StartupAdCooldown      = DEFAULT_STARTUP_AD_COOLDOWN;
            // Must run after EventName is assigned, because the storage key is built from it.
            this.AdsDisplayedTimes      = LoadAdsDisplayedTimes();
        }

        public string               EventName           { get; private set; }
        public RewardInfo           Reward              { get; set; }

        public string ZoneName
        {
            get; private set;
        }

        public string[] PlayerTags
        {
            get; set;
        }

        public string[] Segments
        {
            get; set;
        }

        public int MaxAdsPerDay
        {
            get; set;
        }

        public double AdCooldown
        {
            get; set;
        }

        public double StartupAdCooldown
        {
            get; set;
        }

        public LinkedList<DateTime> AdsDisplayedTimes
        {
            get; set;
        }

        private LinkedList<DateTime> LoadAdsDisplayedTimes()
        {
            var adsDisplayedTimes               = new LinkedList<DateTime>();
            var key                             = this.EventName + " " + ADS_DISPLAY_COUNT_KEY;
            var timeStrList                     = PlayerPrefsX.GetStringArray(key);

            if (timeStrList != null)
            {
                for (var i = 0; i < timeStrList.Length; ++ i)
                {
                    long time;
                    // Entries are stored as tick counts. Any entry that fails to parse is dropped,
                    // and the rest still load.
                    if (long.TryParse(timeStrList[i], out time))
                    {
                        adsDisplayedTimes.AddLast(new DateTime(time));
                    }
                }
            }

            return adsDisplayedTimes;
        }

        private void SaveAdsDisplayedTimes(DateTime[] lAdsDisplayedTimes)
        {
            if (lAdsDisplayedTimes != null)
            {
                var timeStrList                 = new string[lAdsDisplayedTimes.Length];
                for (var i = 0; i < lAdsDisplayedTimes.Length; ++ i)
                {
                    // Stored as raw ticks so LoadAdsDisplayedTimes can rebuild each entry with new
                    // DateTime(ticks).
                    timeStrList[i]              = lAdsDisplayedTimes[i].Ticks.ToString();
                }

                var key                         = this.EventName + " " + ADS_DISPLAY_COUNT_KEY;
                PlayerPrefsX.SetStringArray(key, timeStrList);
            }
        }

        public void UpdateAdsDisplayedTime()
        {
            // Removes the oldest entries from the tail until Count equals MaxAdsPerDay, and
            // AddFirst below then raises it to MaxAdsPerDay + 1. For example, with MaxAdsPerDay 3
            // and 5 entries, two are removed and the new time makes 4.
            while (this.AdsDisplayedTimes.Count > this.MaxAdsPerDay)
            {
                this.AdsDisplayedTimes.RemoveLast();
            }

            this.AdsDisplayedTimes.AddFirst(DateTime.UtcNow);
            this.SaveAdsDisplayedTimes(this.AdsDisplayedTimes.ToArray());
        }

        public bool ExceededAdRequestLimit()
        {
            // The tail is the oldest kept entry. With MaxAdsPerDay 3, an oldest entry 30 hours old
            // gives false and one 20 hours old gives true. With MaxAdsPerDay 0 and an empty list,
            // Last is null, so the result is false.
            if (this.AdsDisplayedTimes.Count >= this.MaxAdsPerDay &&
                this.AdsDisplayedTimes.Last != null)
            {
                var lastTime                    = this.AdsDisplayedTimes.Last.Value;
                var elapsed                     = DateTime.UtcNow - lastTime;
                return elapsed.TotalDays < 1.0f;
            }

            return false;
        }

        public bool IsInAdCooldown()
        {
            if (this.AdsDisplayedTimes.Count > 0 &&
                this.AdsDisplayedTimes.First != null)
            {
                // First is the newest entry and AdCooldown is in minutes. With the default of 0,
                // the result is false whenever the elapsed time is non-negative.
                var elapsedTime             = DateTime.UtcNow - this.AdsDisplayedTimes.First.Value;
                return (elapsedTime.TotalMinutes < this.AdCooldown);
            }
            return false;
        }

        public bool IsInStartupAdCooldown(float fTimeAdSystemWasInitialized)
        {
            // Both values are seconds of Time.realtimeSinceStartup. For example, initialized at 10
            // and now at 100 gives 1.5 minutes, which is still in cooldown when StartupAdCooldown
            // is 2.
            var elapsedTime                     = Time.realtimeSinceStartup - fTimeAdSystemWasInitialized;
            var elapsedTimeInMinute             = TimeSpan.FromSeconds(elapsedTime).TotalMinutes;
            return (elapsedTimeInMinute < this.StartupAdCooldown);
        }
    }
}
