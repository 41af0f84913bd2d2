/*
 * Drives base-layout behaviour through the running game frame by frame and then checks the wall
 * mesh merging directly. Drag moves a selected building by feeding one simulated finger into
 * EnginePlayer one step at a time. The three game tests arrive at the base, act through the menu
 * and popups, then call Restart and check that the moved camp, the wall row or the boost was kept.
 * The last two tests build GameObjects and meshes by hand and call the Optimization merging types
 * with no game running.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// The base: moving a building, walls, a collector's boost.
	/// </summary>
	public partial class BaseTests
	{
		/// <summary>
		/// A finger on the world point vFrom drags to vTo and lifts.
		/// </summary>
		static void Drag(Vector3 vFrom, Vector3 vTo)
		{
			Camera pCamera = GameWorld.GetInstance().GetMainCamera().GetCamera();
			// Twelve steps: Began at i = 0, Moved for 1 to 10, Ended at 11; min(i, 10) puts both
			// step 10 and the Ended step exactly on vTo, so the lift happens at the target.
			for (int i = 0; i <= 11; i++)
			{
				TouchPhase ePhase = i == 0 ? TouchPhase.Began : i == 11 ? TouchPhase.Ended : TouchPhase.Moved;
				Vector3 vAt = Vector3.Lerp(vFrom, vTo, Mathf.Min(i, 10) / 10f);
				// Each frame replaces the touch list with the finger at the world point's screen
				// position under the main camera.
				EnginePlayer.Touches = new[] { new Touch { fingerId = 0, position = pCamera.WorldToScreenPoint(vAt), phase = ePhase } };
				EnginePlayer.Step();
			}
			// The empty list and one more step leave no finger down for the frames that follow.
			EnginePlayer.Touches = new Touch[0];
			EnginePlayer.Step();
		}

		[Fact]
		public void TheBotsCampMovesToFreeGroundNotOntoAnotherBuildingAndStaysWhereItWasDropped()
		{
			Arrive();
			BaseBuilding pCamp = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.NanoBotsCamp);
			// Ground 30 units south, or elsewhere where trash spawned there at random on arrival (the
			// spots lie further apart than the 3 tiles each side that are looked at, so one trash blocks one).
			Vector3 vFree = new[] { new Vector3(0f, 0f, -30f), new Vector3(0f, 0f, -70f), new Vector3(35f, 0f, 0f), new Vector3(35f, 0f, -35f), new Vector3(0f, 0f, 35f) }.Select(v => pCamp.transform.position + v).First(v => BuildingsTileManager.GetInstance().GetTileBuilding(v, 3) == null);
			// Selecting first puts the camp in move mode, so the drag carries the camp and not the
			// camera; releasing the selection drops it.
			Select(pCamp);
			Drag(pCamp.transform.position, vFree);
			Assert.True(ManagementInputReceiver.GetInstance().MayPlace());
			Select(null);
			Vector3 vPlace = pCamp.transform.position;
			Assert.True(Vector3.Distance(vFree, vPlace) < 5f);

			// Onto the main hall: refused, it goes back where it stood.
			Select(pCamp);
			// The target is the main hall's own position, which is occupied, so MayPlace turns
			// false and releasing the selection must put the camp back at vPlace.
			Drag(vPlace, BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall).transform.position);
			Assert.False(ManagementInputReceiver.GetInstance().MayPlace());
			Select(null);
			Assert.Equal(vPlace, pCamp.transform.position);

			Restart();
			Assert.Equal(vPlace, BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.NanoBotsCamp).transform.position);
		}

		[Fact]
		public void WallsBoughtInAChainJoinTheirNeighboursAreKeptAndARowTurnsAsOne()
		{
			Arrive();
			int iNano = Data().GetNano();
			Tap(OpenShopAt("OnClickShop", "OnClickDefense", BUILDING_TYPE.Barrier), "OnClickBuy");
			// Buy closes the shop and puts a new, not yet placed wall under selection; up to 200
			// frames are allowed for both.
			RunUntil(() => !UIPopupManager.GetPopup<ShoppingPopup>().IsOpen() && ManagementInputReceiver.GetInstance().IsNewTower(), 200);
			Frames(5);
			BaseBuilding pWall = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			// Ground for the row, which grows to the left of the first wall, and its turn, that the trash
			// spawned at random on arrival leaves free: a trash beside the row would turn it.
			Drag(pWall.transform.position, new[] { 40f, 60f, 80f }.Select(z => new Vector3(-40f, 0f, z)).First(v => BuildingsTileManager.GetInstance().GetTileBuilding(v - new Vector3(7.5f, 0f, 0f), 3) == null));

			// Each confirmed wall is paid and built at once; the next is offered beside it, selected.
			for (int i = 0; i < 3; i++)
			{
				// Each confirm builds the selected wall and offers the next one 5 units away, so
				// three confirms build three walls and leave a fourth offered; the cancel below
				// drops that fourth, giving the count of 3 and the price times 3.
				Tap(Menu(), "OnClickConfirm");
				Frames(5);
				BaseBuilding pNext = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
				Assert.True(ManagementInputReceiver.GetInstance().IsNewTower());
				Assert.Equal(BUILDING_TYPE.Barrier, pNext.GetBuildingType());
				// The int argument is a precision of one decimal place, not a tolerance.
				Assert.Equal(5f, Vector3.Distance(pWall.transform.position, pNext.transform.position), 1);
				pWall = pNext;
			}
			Tap(Menu(), "OnClickCancel");
			Frames(5);
			EncodedList<BaseBuilding> vWalls = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Barrier);
			Assert.Equal(3, vWalls.Count);
			Assert.Equal(iNano - 3 * Price(BUILDING_TYPE.Barrier, 0, RESOURCE_TYPE.Nano), Data().GetNano());
			// A wall with a wall on its right joins it.
			Assert.Equal(2, vWalls.Count(w => Field<bool[]>(w.GetViewBehaviour(), "m_vHasConnection")[0]));

			Restart();
			vWalls = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Barrier);
			Assert.Equal(3, vWalls.Count);
			// The row runs along x, so ordering by x finds the wall in its middle.
			BaseBuilding pMiddle = vWalls.OrderBy(w => w.transform.position.x).ElementAt(1);
			Select(pMiddle);
			// Bonus select widens the selection from one wall to its whole connected row.
			Tap(Menu(), "OnClickBonusSelect");
			Assert.Equal(3, ManagementInputReceiver.GetInstance().GetSelectedBuildingAll().Length);
			Tap(Menu(), "OnClickRotate");
			Select(null);
			// After the turn all three share the middle wall's x and spread 10 units (two 5-unit
			// gaps) along z, so the row turned as one about its middle.
			Assert.All(vWalls, w => Assert.Equal(pMiddle.transform.position.x, w.transform.position.x));
			Assert.Equal(10f, vWalls.Max(w => w.transform.position.z) - vWalls.Min(w => w.transform.position.z), 1);
		}

		[Fact]
		public void ABoostDoublesACollectorsProductionForItsCrystalsAndIsKept()
		{
			Arrive();
			ResourceColletor pNano = (ResourceColletor)BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorNano);
			int iCash = Data().GetCash();
			ServerDefs pDefs = WebServiceHandler.GetInstance().m_ServerDefs;
			Select(pNano);
			// Collecting before the boost lets the count read after the minute be compared with
			// that minute's output alone.
			Tap(Menu(), "OnClickCollect");
			Tap(Menu(), "OnClickBoost");
			Tap(Popup<GenericPopup>(), "OnClickConfirm");
			RunUntilReal(() => pNano.HasBoost(), 10f);
			Assert.Equal(iCash - pNano.GetUnitData().GetPriceCash(), Data().GetCash());
			Assert.Equal(pDefs.GetResourceBoosterFactor(), pNano.GetBoostFactor());
			// The remaining time is compared in ticks and may be up to one minute short of the
			// full duration, to allow for the time the server round trip takes.
			Assert.InRange(pNano.GetBoostRemainingTime(), pDefs.GetResourceBoosterDuration() - System.TimeSpan.TicksPerMinute, pDefs.GetResourceBoosterDuration());

			// A minute gives twice what it gives unboosted.
			Frames(1800);
			// The rate is per hour: for a rate of 3600 a boosted minute gives 2 × 60 × 3600 / 3600
			// = 120; the range adds one on each side of the floor and ceiling for rounding.
			float fExpected = 2f * 60f * pNano.GetProductionRate() / 3600f;
			Assert.InRange(pNano.GetResourceCount(), Mathf.FloorToInt(fExpected) - 1, Mathf.CeilToInt(fExpected) + 1);

			Restart();
			pNano = (ResourceColletor)BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorNano);
			Assert.True(pNano.HasBoost());
			Assert.Equal(iCash - pNano.GetUnitData().GetPriceCash(), Data().GetCash());
		}

		[Fact]
		public void WallPiecesMergeOntoAContainerThatHasAMeshFilterButNoRendererYet()
		{
			// The piece is tagged and parented like a wall model; the container has a MeshFilter
			// but no MeshRenderer, and after Destroy it must own a renderer holding the piece's
			// material.
			GameObject pPiece = new GameObject("Model");
			pPiece.transform.parent = new GameObject("Barrier1").transform;
			pPiece.tag = "Barrier_";
			pPiece.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			Material pMaterial = new Material((Shader)null);
			pPiece.AddComponent<MeshRenderer>().sharedMaterial = pMaterial;
			GameObject pContainer = new GameObject("World");
			pContainer.AddComponent<MeshFilter>();
			Optimization.BarrierManager pManager = Optimization.BarrierManager.GetInstance(pContainer);
			pManager.Destroy();
			Assert.Same(pMaterial, pContainer.GetComponent<MeshRenderer>().sharedMaterial);
		}

		[Fact]
		public void AWallMeshWithMoreVerticesThanTheOneWithMostTrianglesKeepsItsSlotInTheMergedMesh()
		{
			// Barrier1 has the most triangle indices; Barrier2 has more vertices.
			Vector3[] vFour = { new Vector3(1f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(3f, 0f, 0f), new Vector3(4f, 0f, 0f) };
			Mesh pMany = new Mesh();
			pMany.vertices = new[] { Vector3.up, Vector3.forward, Vector3.right };
			pMany.triangles = new[] { 0, 1, 2, 0, 2, 1 };
			Mesh pWide = new Mesh();
			pWide.vertices = vFour;
			pWide.triangles = new[] { 0, 1, 3 };
			// The loaded wall prefabs get the test meshes, so the merge sizes its slots from them.
			DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Buildings, "Barrier1").GetComponent<MeshFilter>().sharedMesh = pMany;
			DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Buildings, "Barrier2").GetComponent<MeshFilter>().sharedMesh = pWide;
			Optimization.SubMeshesBuffer pBuffer = new Optimization.SubMeshesBuffer("Barrier_");
			Optimization.SubMeshArray<GameObject> pArray = new Optimization.SubMeshArray<GameObject>(2, pBuffer, new GameObject("Walls").AddComponent<MeshFilter>(), new Bounds());
			var vPieces = new Dictionary<Mesh, List<Optimization.SubMeshPair<GameObject>>>();
			vPieces[pWide] = new List<Optimization.SubMeshPair<GameObject>> { new Optimization.SubMeshPair<GameObject> { key = new GameObject("Wall1"), transform = Matrix4x4.identity } };
			vPieces[pMany] = new List<Optimization.SubMeshPair<GameObject>> { new Optimization.SubMeshPair<GameObject> { key = new GameObject("Wall2"), transform = Matrix4x4.identity } };
			Mesh pMerged = pArray.Insert(vPieces);
			Assert.Equal(vFour, pMerged.vertices.Take(4));
			Assert.Equal(new[] { 0, 1, 3 }, pMerged.triangles.Take(3));
			// This holds when each slot holds the largest vertex count, 4, and the largest index
			// count, 6: the merged triangles are then 12 long, index 6 starts pMany's slot, and
			// its first index 0 shifted by 4 lands on Vector3.up.
			Assert.Equal(Vector3.up, pMerged.vertices[pMerged.triangles[pMerged.triangles.Length / 2]]);
		}
	}
}
