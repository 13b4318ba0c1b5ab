using System.IO;
using UnityEngine;
using Xunit;

// The payment tiers, buying a pack (unpaid here, its receipt refused) and the credit the server pushes for a paid one.
[Collection("Game")]
public class PaymentTests
{
    [Fact]
    public void TiersArriveAtTheStartAndFillThePackCards()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            Assert.True(game.RunUntil(() => PaymentServerSetup.GetTierData("tier2") != null), "no tiers");
            Scenes.Touch("click PlayerStats/Paymentbutton", 0.1f, TextWriter.Null);
            Assert.True(game.RunUntil(() => game.Texts().Contains("Pack2/amountText: 800\n")), "no pack card");
            Assert.Contains("Pack3/discountText: 20%", game.Texts());
        }
    }

    static void OpenAndBuyPack2(GameRun game)
    {
        game.RunToBase();
        Assert.True(game.RunUntil(() => PaymentServerSetup.GetTierData("tier2") != null), "no tiers");
        Scenes.Touch("click PlayerStats/Paymentbutton", 0.1f, TextWriter.Null);
        Assert.True(game.RunUntil(() => Scenes.Find("Gui/TopLeft/WinPayment(Clone)/Pack2") != null), "no payment window");
        Scenes.Touch("click Gui/TopLeft/WinPayment(Clone)/Pack2", 0.1f, TextWriter.Null);
    }

    [Fact]
    public void BuyingAPackStaysUnpaid()
    {
        using (GameRun game = new GameRun())
        {
            OpenAndBuyPack2(game);
            int cores = GameState.Player.DAO.powerCore;
            int end = Time.frameCount + 50;
            game.RunUntil(() => Time.frameCount > end);
            Assert.False(PaymentController.ProcessingPurchase);
            Assert.False(PlayerPrefs.HasKey("DSB_PendingPayment"));
            Assert.Equal(cores, GameState.Player.DAO.powerCore);
            Assert.Equal(cores, game.Server.Game.Players[0].User["powerCore"].ToInt32());
            Assert.DoesNotContain(StringDB.Get(317), game.Texts());
            // a receipt the store stand-in reports but no test marked paid: the payment page refuses it as unpaid
            Unibiller.SimulatePurchaseComplete("powercores.tier2", "store-receipt");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(318))), "no payment error");
            Assert.Equal(cores, game.Server.Game.Players[0].User["powerCore"].ToInt32());
            Assert.Equal(cores, GameState.Player.DAO.powerCore);
        }
    }

    [Fact]
    public void APaidPackIsCreditedByTheServerPush()
    {
        using (GameRun game = new GameRun())
        {
            OpenAndBuyPack2(game);
            int cores = GameState.Player.DAO.powerCore;
            game.Server.Game.MarkPaid("store-receipt");
            Unibiller.SimulatePurchaseComplete("powercores.tier2", "store-receipt");
            string credited = StringDB.Get(319).Replace("[AMOUNT]", "800");
            Assert.True(game.RunUntil(() => game.Texts().Contains(credited)), "no credit message");
            Assert.Equal(cores + 800, GameState.Player.DAO.powerCore);
            Assert.Contains("PlayerStats/CoreText: " + (cores + 800), game.Texts());
            Assert.Equal(cores + 800, game.Server.Game.Players[0].User["powerCore"].ToInt32());
            Assert.False(PlayerPrefs.HasKey("DSB_PendingPayment"));
        }
    }
}
