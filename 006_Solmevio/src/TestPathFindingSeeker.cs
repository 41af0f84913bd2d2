/*
 * A BaseEnemy subclass that adds no members and requires TargetSeeker and Seeker components on its
 * object.
 */
using UnityEngine;
using Pathfinding;

[RequireComponent(typeof(TargetSeeker))]
[RequireComponent(typeof(Seeker))]
public class TestPathFindingSeeker : BaseEnemy {
}
