// Stand-in for the A* Pathfinding Project's `Pathfinding.Int3`: a node position in integer units
// (1/1000 of a world unit).
using UnityEngine;

namespace Pathfinding
{
	public struct Int3
	{
		/// <summary>Integer units per world unit.</summary>
		public const int Precision = 1000;

		/// <summary>World units per integer unit.</summary>
		public const float PrecisionFactor = 0.001f;

		public int x;
		public int y;
		public int z;

		public Int3(int iX, int iY, int iZ)
		{
			x = iX;
			y = iY;
			z = iZ;
		}

		public Int3(Vector3 vPosition)
		{
			x = Mathf.RoundToInt(vPosition.x * Precision);
			y = Mathf.RoundToInt(vPosition.y * Precision);
			z = Mathf.RoundToInt(vPosition.z * Precision);
		}
	}
}
