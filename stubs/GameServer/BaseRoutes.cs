// Stands in for the game's web service: the base's own crystal charges that the server keeps, a
// collector's boost and a tired hero's rest, priced from the game's data files.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Routes
	{
		/// <summary>
		/// A collector's production boost ("BuildingBoost" of a building type and level): its crystal
		/// price is the building's iPriceCash of BuildingConfigs; the answer gives the boost's length
		/// (seconds) and factor, the server definitions' ResourceBoosterDuration and
		/// ResourceBoosterFactor.
		/// </summary>
		string BuyBuildingBoost(PlayerRecord pPlayer, string sBuilding, int iLevel, JsonObject pResult)
		{
			int iPrice = m_pData.UnitInt("BuildingConfigs.xml", sBuilding, iLevel, "iPriceCash", -1);
			if (iPrice < 0)
				return "ERROR_ITEM_NOT_FOUND";
			if (!Pay(pPlayer, iPrice))
				return NOT_ENOUGH_CRYSTALS;
			pResult["duration"] = m_pData.Def("ResourceBoosterDuration") ?? "0";
			pResult["factor"] = m_pData.Def("ResourceBoosterFactor") ?? "2";
			return null;
		}

		/// <summary>
		/// A tired hero woken for crystals: the hero's rest left ("iTiredEnd" of the hero save the
		/// client sends, unix seconds) costs the crystals of its time as speed-ups are priced (free
		/// for a hero below the server definitions' TiredHeroFreeLevelMax); the hero is kept rested
		/// and the answer hands back the hero save, refused when the crystals are short.
		/// </summary>
		Reply RestHeroSpeedUp(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				JsonArray pHeroes = Json.Parse(pRequest.Get("hero_save")) as JsonArray;
				JsonObject pHero = pHeroes == null ? null : Hero(pHeroes, pRequest.Get("hero_enum"));
				if (pHero == null)
					return Fail("ERROR_ITEM_NOT_FOUND");
				long lLeft = Json.ToLong(pHero["iTiredEnd"], 0) - ServerState.Now();
				if (lLeft > 0 && Json.ToInt(pHero["iLevel"]) >= m_pData.DefInt("TiredHeroFreeLevelMax", 0) && !Pay(p, SpeedUpPrice((int)lLeft)))
					return FailBalance(p, NOT_ENOUGH_CRYSTALS);
				pHero.Remove("iTiredEnd");
				p.m_sHeroSave = pHeroes.ToJsonString(Json.Options);
				return Ok(Balance(p, new JsonObject { ["msg"] = SUCCESS, ["hero_save"] = p.m_sHeroSave }));
			});
		}
	}
}
