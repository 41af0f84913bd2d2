/// <summary>
/// Records crystal spending as analytics events named "Crystals" through the analytics manager's
/// shared instance. Each event carries a verb, a location and a quantity. The quantity is reported
/// as a range label instead of the exact amount. The speed-up and skin helpers send a fixed verb.
/// </summary>
public static class AnalyticsEventsProxy
{
    public static void LogCrystalSpend(string sVerb, string sLocation, int iAmount)
    {
        RenrenorAnalyticsManager.GetInstance().LogEventWithParams("Crystals", false,
            new[] { "Verb", sVerb, "Location", sLocation, "Quantity", FormatCrystalAmount(iAmount) });
    }

    public static void LogCrystalSpendSpeedUp(string sLocation, int iAmount, string sKind)
    {
        RenrenorAnalyticsManager.GetInstance().LogEventWithParams("Crystals", false,
            new[] { "Verb", "Speed-up Purchased", "Location", sLocation, "Quantity", FormatCrystalAmount(iAmount) });
    }

    public static void LogCrystalSpendSkin(string sLocation, int iAmount, AvailableSkin eSkinType, HeroType eHero)
    {
        RenrenorAnalyticsManager.GetInstance().LogEventWithParams("Crystals", false,
            new[] { "Verb", "Buy Skin", "Location", sLocation, "Quantity", FormatCrystalAmount(iAmount) });
    }


    /// <summary>
    /// Lower bounds are inclusive: 99 gives "0 - 100", 100 gives "100 - 500", 1000 gives "&gt;
    /// 1000", and negatives give "Others".
    /// </summary>
    static string FormatCrystalAmount(int iAmount)
    {
        if (iAmount < 0)         return "Others";
        if (iAmount < 100)       return "0 - 100";
        if (iAmount < 500)       return "100 - 500";
        if (iAmount < 1000)      return "500 - 1000";
        if (iAmount >= 1000)     return "> 1000";
        return "Others";

    }
}
