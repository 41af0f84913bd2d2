/*
 * Exercises the core classes on an engine that the EngineTest base resets for each test, with
 * frames of 1/30 s. Each test checks a single class: language texts, the JSON helper, encoded
 * values, a bezier move and the scheduler. Tests that need time to pass step the engine frame by
 * frame, and RunUntil fails if its condition does not hold within the frame limit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// The core classes that the toolkit and the game rest on: texts, JSON, encoded values, scheduling.
	/// </summary>
	public class CoreTests : EngineTest
	{
		[Fact]
		public void LokakiFindsTextsByIdAndKeyFallsBackToEnglishAndReplacesTags()
		{
			// The table is tab-separated with a header row, and a line starting with # is skipped.
			// Row 18 has no key and an empty BR cell, so reading it in BR falls back to the
			// English text.
			Lokaki.SetLanguageDatabase("ID\tKEY\tEnglish\tBR\n# comment\n13\tPOPUP_TITLE\tConnection lost\tConexao perdida\n18\t\t<value>d\t\n");
			Lokaki.SetCurrentLanguage(Lokaki.LANGUAGES.BR);
			try
			{
				Assert.Equal("Conexao perdida", Lokaki.GetText(13));
				Assert.Equal("Conexao perdida", Lokaki.GetText("POPUP_TITLE"));
				Assert.Equal("<value>d", Lokaki.GetText(18));
				// An unknown id or key gives an empty string rather than an exception.
				Assert.Equal(string.Empty, Lokaki.GetText(99999));
				Assert.Equal(string.Empty, Lokaki.GetText("NO_SUCH_KEY"));

				Lokaki.AddDynamicTag("<player>", () => "Ana");
				Assert.Equal("Hello Ana", Lokaki.ReplaceDynamicTags("Hello <player>"));
			}
			finally
			{
				// Lokaki's tags and language are static, so they are restored for later tests.
				Lokaki.ClearDynamicTags();
				Lokaki.SetCurrentLanguage(Lokaki.LANGUAGES.English);
			}
		}

		[Fact]
		public void JsonObjectHelperReadsNestedValuesDefaultsAndRejectsMalformedText()
		{
			JsonObjectHelper pJson = new JsonObjectHelper("{\"result\":{\"player_id\":1001,\"list\":[1,2,3],\"ratio\":0.5,\"name\":\"Ana\",\"big\":635089859527172126}}");
			Assert.True(pJson.IsInitialized());
			JsonObjectHelper pResult = new JsonObjectHelper(pJson.GetHastable("result"));
			Assert.Equal(1001, pResult.GetInt("player_id"));
			Assert.Equal(new[] { 1, 2, 3 }, pResult.ToIntArray("list"));
			Assert.Equal(0.5f, pResult.GetFloat("ratio"));
			Assert.Equal("Ana", pResult.GetString("name"));
			// This value is beyond int range, so it must come back exactly as a long.
			Assert.Equal(635089859527172126L, pResult.GetLong("big"));
			Assert.Equal(7, pResult.GetInt("missing", 7));
			Assert.Equal("none", pResult.GetString("missing", "none"));

			// The text is cut off, so the helper stays uninitialized and its getters return the
			// given default.
			JsonObjectHelper pBad = new JsonObjectHelper("{\"result\": [1, 2");
			Assert.False(pBad.IsInitialized());
			Assert.Equal(-1, pBad.GetInt("result", -1));
		}

		[Fact]
		public void EncodedValuesConvertBackExactly()
		{
			EncodedInt iValue = 123456789;
			EncodedFloat fValue = 0.1f;
			EncodedLong lValue = long.MinValue;
			Assert.Equal(123456789, (int)iValue);
			Assert.Equal(0.1f, (float)fValue);
			Assert.Equal(long.MinValue, (long)lValue);
		}

		[Fact]
		public void ABezierMoveFromTransitionParametersGoesFromItsStartToItsEnd()
		{
			GameObject pObject = new GameObject("Moved");
			AnimParams pParams = new AnimParams { mode = EZAnimation.ANIM_MODE.FromTo, vec = new Vector3(1f, 0f, 0f), vec2 = new Vector3(5f, 0f, 0f), duration = 0.5f, transition = new EZTransition() };
			Assert.True(new VelsaniaAnimatePositionBezier().Start(pObject, pParams));
			Assert.Equal(new Vector3(1f, 0f, 0f), pObject.transform.localPosition);
			// 0.5 s at 1/30 s per frame is 15 frames, so 60 frames leaves margin.
			RunUntil(() => pObject.transform.localPosition == new Vector3(5f, 0f, 0f), 60);
		}

		[Fact]
		public void SchedulerRunsCommandsInTimeOrderAndSkipsCancelledOnes()
		{
			List<string> vRan = new List<string>();
			Scheduler.Execute(() => vRan.Add("late"), 0.5f);
			Scheduler.Execute(() => vRan.Add("early"), 0.1f);
			Scheduler.ScheduleInfo pCancelled = Scheduler.ManagedExecute("save", () => vRan.Add("cancelled"), 0.2f);
			// A second call with the same key returns the existing entry, so "twice" never runs.
			Assert.Same(pCancelled, Scheduler.ManagedExecute("save", () => vRan.Add("twice"), 0.2f));
			pCancelled.Cancel();

			// One frame is 1/30 s, which is short of the earliest delay of 0.1 s.
			EnginePlayer.Step();
			Assert.Empty(vRan);
			RunUntil(() => vRan.Count == 2, 60);
			// These 30 extra frames (1 s) pass the cancelled entry's 0.2 s, showing that it stays
			// skipped.
			for (int i = 0; i < 30; i++)
				EnginePlayer.Step();
			Assert.Equal(new[] { "early", "late" }, vRan);
		}
	}
}
