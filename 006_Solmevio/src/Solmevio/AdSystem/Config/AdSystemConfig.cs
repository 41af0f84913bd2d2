/*
 * Builds the ad system's configuration from an XML string whose root is an AdSystemConfig element.
 * The constructor reads three things in order: the required AdConversionRate, then an
 * AdNetworkConfig for each network element under AdNetworks with its Android zones, then an
 * AdEvent for each AdEvent element, keyed by event name. A missing or unreadable conversion rate
 * throws and stops construction. A faulty AdEvent entry is logged and then either skipped or left
 * with a default. Each AdEvent reads its stored display times from PlayerPrefsX when constructed,
 * so building this config also reads saved state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace Solmevio.AdSystem.Config
{
    public class AdSystemConfig
    {
        public AdSystemConfig(string sXml)
        {
            // XDocument.Parse throws on malformed XML, and the exception leaves the constructor
            // before any property is set.
            var xDoc                            = XDocument.Parse(sXml);
            var xConfig                         = xDoc.Element("AdSystemConfig");

            // Exception to be thrown for this property is different
            // from the others.
            if (xConfig.Element(XML_KEY_AD_CONVERSION_RATE) != null)
            {
                var adConversionRateStr         = xConfig.Element(XML_KEY_AD_CONVERSION_RATE).Value;
                var adConversionRateVal         = -1.0f;
                // Parsed with the invariant culture, so the decimal separator is always a dot.
                if (float.TryParse(adConversionRateStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out adConversionRateVal))
                {
                    // Because AllowThousands is combined with the invariant culture, the comma is
                    // taken as a group separator, so "1,5" parses as 15 and not 1.5.
                    this.AdConversionRate       = adConversionRateVal;
                }
                else
                {
                    throw new ArgumentException("[AdSystemConfig] Failed to read the AdConversionRate property.");   
                }
            }
            else
            {
                throw new ArgumentException("[AdSystemConfig] AdConversionRate property not defined in the AdSystemConfig.xml file.");
            }
            
            // AdNetworks
            var loadedAdNetworks                = new Dictionary<string, AdNetworkConfig>();
            // Elements() yields only the direct children of the AdNetworks element.
            var xElemNetworks                   = xConfig.Element(XML_KEY_IMPLEMENTATION_NETWORKS);
            foreach (var node in xElemNetworks.Elements())
            {
                var networkName                 = node.Name.ToString();
                // The match is case-sensitive and may occur anywhere in the name, so MyNetworkA is
                // kept and Settings is skipped.
                if (!networkName.Contains("Network")) { continue; }

                var zonesNode                   = null as IEnumerator<XElement>;
                var currentNodeChildren         = node.Elements().GetEnumerator();
                // Only the first child named AndroidZones is used. If there is none, zonesNode
                // stays null and the network gets no zones.
                while (currentNodeChildren.MoveNext())
                {
                    var child                   = currentNodeChildren.Current;
                    if (child.Name.ToString() == "AndroidZones")
                    {
                        zonesNode               = child.Elements().GetEnumerator();
                        break;
                    }
                }

                var priorityParam               = int.MaxValue;
                var priorityNode                = node.Element("Priority");
                if (priorityNode != null)
                {
                    // If Priority is present but not an integer, TryParse writes 0 into
                    // priorityParam. int.MaxValue therefore remains only when the Priority element
                    // is absent.
                    int.TryParse(priorityNode.Value, out priorityParam);
                }

                var currentNetwork              = new AdNetworkConfig(priorityParam, node);

                if (zonesNode != null)
                {
                    while (zonesNode.MoveNext())
                    {
                        var child               = zonesNode.Current;
                        if (child.Name.ToString().Contains("#com")) { continue; }

                        // Each zone maps the child element's name to its trimmed text.
                        currentNetwork.AddZone(child.Name.ToString(), child.Value.Trim());
                    }
                }
                    
                // Dictionary.Add throws on a repeated network element name, which aborts the whole
                // constructor.
                loadedAdNetworks.Add(networkName, currentNetwork);
            }
            
            this.AdNetworks                     = loadedAdNetworks;

            // AdEvents
            var loadedAdEvents                  = new Dictionary<string, AdEvent>();
            var elemAdEventList                 = xConfig.Elements(XML_KEY_AD_EVENT);
            foreach (var elemAdEvent in elemAdEventList)
            {
                var elemName                    = elemAdEvent.Element("EventName");
                // EventName and ZoneName are both required. An AdEvent missing either one is
                // logged and left out of AdEvents.
                if (elemName == null)
                {
                    Debug.LogWarning("[AdSystemConfig] Failed to read the EventName property in one AdEvent.");
                    continue;
                }

                var elemZone                    = elemAdEvent.Element("ZoneName");
                if (elemZone == null)
                {
                    Debug.LogWarning("[AdSystemConfig] Failed to read the ZoneName property in one AdEvent.");
                    continue;
                }

                var loadedAdEvent               = new AdEvent(elemName.Value, elemZone.Value);
                var elemRewardInfo              = elemAdEvent.Element("RewardInfo");
                if (elemRewardInfo != null)
                {
                    // A missing RewardName or RewardValue element or a non-integer value is caught
                    // here and logged, and the event's Reward stays unset.
                    try
                    {
                        var rewardInfo          = new RewardInfo();
                        var elemRewardName      = elemRewardInfo.Element("RewardName");
                        rewardInfo.Name         = elemRewardName.Value;
                        var elemRewardValue     = elemRewardInfo.Element("RewardValue");
                        rewardInfo.Value        = int.Parse(elemRewardValue.Value);
                        loadedAdEvent.Reward    = rewardInfo;
                    }
                    catch (Exception bleh)
                    {
                        Debug.LogWarning("[AdSystemConfig] Failed to read the RewardInfo property in one AdEvent. Exception occurred: " + bleh.Message);
                    }
                }
                
                var elemPlayerTags              = elemAdEvent.Element("PlayerTags");
                if (elemPlayerTags != null)
                {
                    // Splitting on spaces and commas with empty entries removed turns "vip,
                    // new,,beta" into three tags.
                    loadedAdEvent.PlayerTags    = elemPlayerTags.Value.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                }

                var elemSegments                = elemAdEvent.Element("Segments");
                if (elemSegments != null)
                {
                    loadedAdEvent.Segments      = elemSegments.Value.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                }

                var maxAdsPerDay                = 0;
                var elemMaxAdsPerDay             = elemAdEvent.Element(XML_KEY_MAX_ADS_PER_DAY);
                // MaxAdsPerDay, AdCooldown and StartupAdCooldown are overwritten only when the
                // element is present and parses. Otherwise the AdEvent keeps its constructor
                // defaults.
                if (elemMaxAdsPerDay != null &&
                    int.TryParse(elemMaxAdsPerDay.Value, out maxAdsPerDay))
                {
                    loadedAdEvent.MaxAdsPerDay  = maxAdsPerDay;
                }

                var adCooldown                  = 0.0;
                var elemAdCooldown              = elemAdEvent.Element(XML_KEY_AD_COOLDOWN);
                // Because of the invariant culture, "2.5" means two and a half minutes whatever
                // the device locale.
                if (elemAdCooldown != null &&
                    double.TryParse(elemAdCooldown.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out adCooldown))
                {
                    loadedAdEvent.AdCooldown    = adCooldown;
                }

                var startupAdCooldown           = 0.0;
                var elemStartupAdCooldown       = elemAdEvent.Element("StartupAdCooldown");
                if (elemStartupAdCooldown != null &&
                    double.TryParse(elemStartupAdCooldown.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out startupAdCooldown))
                {
                    loadedAdEvent.StartupAdCooldown = startupAdCooldown;
                }

                // Keyed by EventName. A second AdEvent with the same name makes Add throw and
                // aborts construction.
                loadedAdEvents.Add(elemName.Value, loadedAdEvent);
            }

            this.AdEvents                       = loadedAdEvents;
        }

        public float AdConversionRate
        {
            get; set;
        }

        public Dictionary<string, AdEvent> AdEvents
        {
            get; set;
        }

        public Dictionary<string, AdNetworkConfig> AdNetworks
        {
            get; set;
        }

        /// <summary>
        /// These are the element names looked up in the XML. Other AdEvent child names, such as
        /// StartupAdCooldown and EventName, are written inline in the constructor.
        /// </summary>
        public const string XML_KEY_MAX_ADS_PER_DAY             = "MaxAdsPerDay";
        public const string XML_KEY_AD_COOLDOWN                 = "AdCooldown";
        public const string XML_KEY_AD_CONVERSION_RATE          = "AdConversionRate";
        public const string XML_KEY_AD_EVENT                    = "AdEvent";
        public const string XML_KEY_IMPLEMENTATION_NETWORKS     = "AdNetworks";
    }
}
