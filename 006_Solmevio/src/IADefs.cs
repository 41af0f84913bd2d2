/*
 * Holds tuning values for AI wall avoidance, same-wall targeting, ranged paths, wall jumping and
 * the seek process limit as public static fields, so any code can read or change them at runtime.
 */
using UnityEngine;

public class IADefs
{
    public static float MAX_DISTANCE_TO_AVOID_WALL = 30.0f;
    public static float MAX_DISTANCE__PERCENT_TO_AVOID_WALL = 1.2f;
    public static int MAX_LIST_SEARCH_TO_AVOID = 4;
    public static float MAX_DISTANCE_TO_TARGET_SAME_WALL = 80.0f;
    public static float MAX_DISTANCE_TO_TARGET_RANGED_PATH = 60.0f;
    public static float MAX_DISTANCE_PERCENT_TO_TARGET_RANGED_PATH = 1.3f;
    public static float MAX_WALLS_TO_JUMP = 3;
    public static int SEEK_PROCESS_LIMIT = 10;
}
