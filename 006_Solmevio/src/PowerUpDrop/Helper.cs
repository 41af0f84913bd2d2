/*
 * Utilities for the drop code: a log call compiled in only where VERBOSE_ON is defined, and a
 * random point between two corners.
 */
using UnityEngine;
using System.Diagnostics;
namespace PowerUpDrop{
    public static class Helper {
        [Conditional("VERBOSE_ON")] 
        public static void verbose(string msg) {
            UnityEngine.Debug.Log(msg);
        }

        public static Vector3 RandomInsideCube(Vector3 v1, Vector3 v2) {
        	// Three draws from the PowerUps stream in x, y, z order; changing that order changes
        	// which point a given stream yields.
        	float x = PRNGOrganizer.Instance.NextFloat("PowerUps", v1.x, v2.x);
        	float y = PRNGOrganizer.Instance.NextFloat("PowerUps", v1.y, v2.y);
        	float z = PRNGOrganizer.Instance.NextFloat("PowerUps", v1.z, v2.z);
        	return new Vector3(x, y, z);
        }
    }
}
