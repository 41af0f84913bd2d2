/*
 * Tests the game data reader against data files filled in memory and against the shipped files,
 * and also tests trigger events and the expression evaluator. The constructor and Dispose both
 * clear the downloader and the reader cache, so each test sees only the data it sets itself.
 * SetData overwrites one file's contents before any read of that file.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// The game's domain rules: data read by type and level, units in the scene, events, expressions.
	/// </summary>
	public class DomainTests : EngineTest
	{
		/// <summary>
		/// GetFile is called only for its effect, and its result is discarded. The loop then
		/// replaces the data of every dynamic file entry whose kind matches.
		/// </summary>
		static void SetData(GameDataDownloader.FILES eFile, string sXml)
		{
			GameDataDownloader.GetInstance().GetFile(eFile);
			foreach (DynamicFile pFile in GameDataDownloader.GetInstance().m_pDynamicFile)
				if (pFile.m_eFile == eFile)
					pFile.SetData(sXml);
		}

		public DomainTests()
		{
			GameDataDownloader.Clear();
			GameDataReader.ClearCache();
		}

		public override void Dispose()
		{
			GameDataDownloader.Clear();
			GameDataReader.ClearCache();
			base.Dispose();
		}

		[Fact]
		public void GameDataReaderAnswersByTypeAndLevelFromItsDataFiles()
		{
			SetData(GameDataDownloader.FILES.BuildingConfigs, "<BuildingConfigs>"
				+ "<Unit type=\"MainHall\" level=\"0\"><fHealth>100</fHealth><iBuildTime>5</iBuildTime></Unit>"
				+ "<Unit type=\"MainHall\" level=\"1\"><fHealth>250</fHealth><iBuildTime>60</iBuildTime></Unit></BuildingConfigs>");
			SetData(GameDataDownloader.FILES.TowerConfigs, "<TowerConfigs><Unit type=\"StrongTower\" level=\"0\"><fAttack>12</fAttack></Unit></TowerConfigs>");
			SetData(GameDataDownloader.FILES.EnemyConfigs, "<EnemyConfigs><Unit type=\"ENEMY_BEETLE\" level=\"2\"><fAttack>30</fAttack><fSpeed>4</fSpeed></Unit></EnemyConfigs>");
			SetData(GameDataDownloader.FILES.HeroConfigs, "<HeroConfigs><Unit type=\"HERO_MAXIMUS\" level=\"3\"><fHealth>900</fHealth></Unit><Unit type=\"MaximumValue\" level=\"0\"/></HeroConfigs>");

			Assert.Equal(250f, GameDataReader.GetBuildingData(BUILDING_TYPE.MainHall, 1).Value.GetHealth());
			Assert.Equal(60, GameDataReader.GetBuildingData(BUILDING_TYPE.MainHall, 1).Value.GetBuildTime());
			// The max level is 1 because MainHall has entries at levels 0 and 1 only.
			Assert.Equal(1, GameDataReader.GetBuildingMaxLevel(BUILDING_TYPE.MainHall));
			// StrongTower is a building type, but its data comes from the TowerConfigs file.
			Assert.Equal(12f, GameDataReader.GetBuildingData(BUILDING_TYPE.StrongTower, 0).Value.GetAttack());
			// A level that has no entry gives null rather than a default value.
			Assert.Null(GameDataReader.GetBuildingData(BUILDING_TYPE.MainHall, 2));
			// A type with no entries in any file gives -1.
			Assert.Equal(-1, GameDataReader.GetBuildingMaxLevel(BUILDING_TYPE.HeroesHall));

			Assert.Equal(30f, GameDataReader.GetEnemyData(EnemyType.ENEMY_BEETLE, 2).Value.GetAttack());
			// Only level 2 is present, and it is reported as the max level, so the max is the
			// highest level found, not a count of levels.
			Assert.Equal(2, GameDataReader.GetEnemyMaxLevel(EnemyType.ENEMY_BEETLE));
			Assert.Equal(900f, GameDataReader.GetHeroData(HeroType.HERO_MAXIMUS, 3).Value.GetHealth());
		}

		/// <summary>
		/// No SetData is called here, so after the clear the reader answers from the files shipped
		/// with the game.
		/// </summary>
		[Fact]
		public void GameDataReaderReadsTheShippedFiles()
		{
			Assert.Equal(2250f, GameDataReader.GetBuildingData(BUILDING_TYPE.MainHall, 1).Value.GetHealth());
			Assert.Equal(5, GameDataReader.GetBuildingMaxLevel(BUILDING_TYPE.MainHall));
			Assert.True(GameDataReader.GetEnemyData(EnemyType.ENEMY_BEETLE, 0).Value.GetHealth() > 0f);
			Assert.True(GameDataReader.GetHeroData(HeroType.HERO_MAXIMUS, 1).Value.GetHealth() > 0f);
			Assert.Equal("WWW", GameDataReader.GetServerDefsValue("WebServiceEngine"));
		}

		[Fact]
		public void TriggerEventsCarryTheirParamsAndStopWhenCancelledOrSpent()
		{
			List<int> vSeen = new List<int>();
			System.Action<RenrenorTriggerEvent> pListener = pEvent =>
			{
				Assert.True(pEvent.HasParam<int>(0));
				Assert.False(pEvent.HasParam<string>(0));
				// Asking for an index the event does not carry gives null.
				Assert.Null(pEvent.GetParam<string>(1));
				vSeen.Add(pEvent.GetParam<int>(0));
				if (pEvent.GetParam<int>(0) == 2)
					pEvent.Cancel();
			};
			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnServerDefsReady, pListener);
			int iOnce = 0;
			// The third argument limits this listener to one call, so iOnce stays at 1 across
			// three triggers.
			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnServerDefsReady, e => iOnce++, 1);
			try
			{
				RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnServerDefsReady, 1);
				RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnServerDefsReady, 2);
				RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnServerDefsReady, 3);
			}
			finally
			{
				// Removing the event's listeners in finally keeps them from reaching other tests,
				// even when an assert fails.
				RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnServerDefsReady);
			}
			// The listener cancelled the event carrying 2, so the third trigger does not reach it.
			Assert.Equal(new[] { 1, 2 }, vSeen);
			Assert.Equal(1, iOnce);
		}

		/// <summary>
		/// This field is public and static so that an expression can read it by its full name.
		/// </summary>
		public static int s_iEvalValue = 5;

		[Fact]
		public void RenrenorEvalEvaluatesExpressionsAndReportsBadOnes()
		{
			Assert.Equal(7, System.Convert.ToInt32(RenrenorEval.Eval("1 + 2 * 3")));
			Assert.Equal(true, RenrenorEval.Eval("2 >= 2 && !(1 == 2)"));
			Assert.Equal(true, RenrenorEval.Eval("Solmevio.Tests.DomainTests.s_iEvalValue > 4"));
			Assert.Equal(BUILDING_TYPE.MainHall, RenrenorEval.Eval("BUILDING_TYPE.MainHall"));
			// With EMPTY_NULL, an empty expression and an unknown name both give null; without it,
			// the unknown name throws EvalException.
			Assert.Null(RenrenorEval.Eval("", RenrenorEval.EVAL_OPTIONS.EMPTY_NULL));
			Assert.Null(RenrenorEval.Eval("NoSuchClass.Value", RenrenorEval.EVAL_OPTIONS.EMPTY_NULL));
			Assert.Throws<RenrenorEval.EvalException>(() => RenrenorEval.Eval("NoSuchClass.Value"));
		}
	}
}
