/*
 * Remembers recently fought opponents in PlayerPrefs as a JSON object that maps player id to the
 * server time of the fight. CacheOpponent reads that object, adds to it, prunes it and writes it
 * back. GetOpponentsIds only reads it, so expired entries stay until the next CacheOpponent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solmevio.Dorvenex.Matchmaking
{
    public static class MatchmakingOpponentFilter
    {
        /// <summary>
        /// In seconds, since CleanCache compares it with TicksToSeconds of the elapsed server time:
        /// 300 s is five minutes.
        /// </summary>
        private const int EXPIRE_TIME = 300;

        private static List<int> m_vOpponents;

        public static void CacheOpponent(int iPlayerId)
        {
            if (m_vOpponents == null)
                m_vOpponents = new List<int>();

            string response = PlayerPrefs.GetString("CachedOpponents");
            Hashtable hash = new JsonObjectHelper(response).ToHashtable();

            if (hash == null)
                hash = new Hashtable();

            // Stored as a string, which CleanCache parses back with long.TryParse. Fighting the
            // same id again overwrites the old time.
            hash[iPlayerId] = DorvenexUtility.GetServerTime() + "";
            hash = CleanCache(hash);
            PlayerPrefs.SetString("CachedOpponents", MiniJSON.JsonEncode(hash));
        }

        public static int[] GetOpponentsIds()
        {
            string response = PlayerPrefs.GetString("CachedOpponents");
            Hashtable hash = new JsonObjectHelper(response).ToHashtable();

            if (hash != null)
            {
                List<int> ids = new List<int>();

                foreach (System.Object key in hash.Keys)
                {
                    int iId;

                    // Keys that do not parse as integers are skipped rather than failing the call.
                    if (key != null && int.TryParse(key.ToString(), out iId))
                        ids.Add(iId);
                }

                return ids.ToArray();
            }

            // Returns null, not an empty array, when the stored text does not parse into a hash.
            return null;
        }

        public static Hashtable CleanCache(Hashtable hash)
        {
            List<object> vObjToRemove = new List<object>();

            if (hash != null)
            {
                foreach (object key in hash.Keys)
                {
                    if (hash[key] != null)
                    {
                        long iLastFight;

                        // An entry is dropped when its value is null, is not a whole number, or is
                        // at least EXPIRE_TIME seconds old.
                        if (long.TryParse(hash[key].ToString(), out iLastFight))
                        {
                            if (DorvenexUtility.TicksToSeconds(DorvenexUtility.GetServerTime() - iLastFight) >= EXPIRE_TIME)
                                vObjToRemove.Add(key);
                        }
                        else
                        {
                            vObjToRemove.Add(key);
                        }
                    }
                    else
                    {
                        vObjToRemove.Add(key);
                    }
                }

                // Removal waits until enumeration has finished, because changing a Hashtable while
                // enumerating its keys throws.
                for (int i = 0; i < vObjToRemove.Count; i++)
                {
                    hash.Remove(vObjToRemove[i]);
                }
            }

            return hash;
        }

        public static void DeInit()
        {
            if (m_vOpponents != null)
                m_vOpponents.Clear();
            m_vOpponents = null;
        }
    }
}
