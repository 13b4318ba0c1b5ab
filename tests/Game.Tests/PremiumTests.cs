using Xunit;

[Collection("Game")]
public class PremiumTests
{
    [Fact]
    public void PremiumCostFallsPerUnitBeyondEachResourceTier()
    {
        GameConfiguration.Read(new StaticFileDAO()); // tiers 1000 and 10000, factor 0.5, 0.1 premium per resource

        Assert.Equal(50, GameState.GetPremiumCost(Currencies.Banana, 500));
        Assert.Equal(300, GameState.GetPremiumCost(Currencies.Iron, 5000));   // 1000 + 4000 * 0.5
        Assert.Equal(800, GameState.GetPremiumCost(Currencies.Oxygen, 20000)); // 1000 + 9000 * 0.5 + 10000 * 0.25
        Assert.Equal(-1, GameState.GetPremiumCost(Currencies.Premium, 10));
    }
}
