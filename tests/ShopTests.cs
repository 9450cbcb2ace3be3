/*
 * Exercises the ways the hub takes payment (credits, carbon, pack currencies, real-money billing,
 * wheel spins and VIP passes) and checks refusals as well as grants against the player's currency
 * rows. By default this class's Tap runs one second of frames after each tap instead of TestGame's
 * half second. Reload writes a row into the server's copy of the player and refetches it, so a
 * test can set a balance partway through. Claim sends an achievement claim directly and returns
 * the reply's code. The static switches on GoogleIAB and Advertisement are reset in finally blocks
 * so that a failing step does not leave them on.
 */
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;
using static TestGame;

public class ShopTests
{
    private const string Top = "UI Root/screenMain/topRight/";
    private const string Panel = "UI Root/modalPanel/";
    private const string Yes = Panel + "modalGeneral/buttons/sharedOrangeButton/button";

    /// <summary>
    /// Hides TestGame.Tap inside this class, so each tap here runs 1 second of frames afterward
    /// unless told otherwise.
    /// </summary>
    private static void Tap(HeadlessPlayer player, string path, float seconds = 1f) => TestGame.Tap(player, path, seconds);

    // The player's data changed on the server (as by another device or a day gone by): the game loads it again.
    private static void Reload(string set, string key, JsonObject columns)
    {
        // TestPut changes only the server's copy; GetMe's callback is awaited for up to 10 seconds
        // so that Game.ME holds the new row before the test reads it.
        GameServer.TestPut(Game.ME.id, set, key, columns);
        bool reloaded = false;
        Game.CONTROLLER.server.GetMe(s => reloaded = true, false);
        Assert.True(TestGame.RunUntil(() => reloaded, 10));
    }

    // The game's claim of an achievement; its reply's code.
    private static string Claim(string achievement)
    {
        ServerRequest reply = null;
        // The reply arrives through the callback without any further call, and the code "0" is
        // what the tests read as not claimed.
        new ServerRequest("PEAchievementClaim", s => reply = s, new System.Collections.Generic.Dictionary<string, string> { ["achType"] = achievement });
        Assert.True(TestGame.RunUntil(() => reply != null, 10));
        // The code is turned into text, so it is compared as a string such as "0".
        return reply.parsed["code"].ToString();
    }

    private static string Message()
    {
        return Label(Panel + "modalGeneral/sharedBackgroundSmall/background/textModalDescription");
    }

    [Fact]
    public void BuyingAnOfferWithCreditsFromTheHub()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        Tap(player, Top + "sales/icon");
        // The first offer shown is priced x100; the player starts with 500 credits, so buying it
        // leaves 500 - 100 = 400.
        Assert.Equal("x100", Label(Panel + "modalSpecialSale/middleIconWidget/textModalIconValue"));
        Tap(player, Panel + "modalSpecialSale/sharedOrangeButton/button");
        Tap(player, Yes);

        // Two items arrive (carbon and a free pack), and the hub's credit label shows the new 400
        // at once.
        Assert.Equal("2 items received", Label(Panel + "modalItemsReceived/textModalRecieved"));
        Assert.Equal(400, Game.ME.currency(Currency.CREDITS));
        Assert.Equal(3000, Game.ME.currency(Currency.CARBON));
        Assert.Equal(1, Game.ME.currency(Currency.FREE_PACK));
        Assert.Equal("400", Label("UI Root/screenMain/topLeft/credits/amount"));

        // Its one allowed buy ends it: the sales open on the next offer.
        Tap(player, Panel + "modalItemsReceived/sharedBackgroundLarge/sharedCloseButton/background");
        Tap(player, Top + "sales/icon");
        // With the first offer used up, the sale opens on the next one, which is priced in real
        // money.
        Assert.Equal("$0.99 USD", Label(Panel + "modalSpecialSale/middleIconWidget/textModalIconValue"));
    }

    // The global sale is left of the assigned offer: bought for its 300 credits, it gives its 2000 carbon; a second buy,
    // with 200 credits left, is refused and gives nothing.
    [Fact]
    public void BuyingTheGlobalSaleWithCreditsRefusedWhenShort()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        string received = Panel + "modalItemsReceived/";
        // Two rounds of the same purchase. The first spends 300 of 500 credits and raises carbon
        // from 2000 to 4000. The second finds 200 < 300, so both amounts must stay unchanged, and
        // the same asserts hold in both rounds.
        for (int buy = 0; buy < 2; buy++)
        {
            Tap(player, Top + "sales/icon");
            Tap(player, Panel + "modalSpecialSale/sharedLeftSideArrowButton/leftButton");
            Assert.Equal("x300", Label(Panel + "modalSpecialSale/middleIconWidget/textModalIconValue"));
            Tap(player, Panel + "modalSpecialSale/sharedOrangeButton/button");
            Tap(player, Yes);
            Assert.Equal(200, Game.ME.currency(Currency.CREDITS));
            Assert.Equal(4000, Game.ME.currency(Currency.CARBON));
            // Only the first round opens the received modal; the refusal opens none, as the null
            // checks after the loop confirm.
            if (buy == 0)
            {
                Assert.Equal("1 items received", Label(received + "textModalRecieved"));
                Tap(player, received + "sharedBackgroundLarge/sharedCloseButton/background");
            }
        }
        Assert.Null(HeadlessPlayer.Existing(received));
        Assert.Null(HeadlessPlayer.Existing(Panel + "modalSpecialSale"));
    }

    [Fact]
    public void BuyingFromTheShopWithCurrencyAShipAndAPackRefusedWhenShort()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        string tray = Panel + "modalShop/categoryScreen/sharedTrayH/grid/";
        Tap(player, Top + "shop/icon");
        Tap(player, Panel + "modalShop/mainScreen/bottomRightBox");
        // The ship chicklet is priced x500, and buying it takes carbon from 2000 to 1500 while
        // credits stay at 500.
        Assert.Equal("x500", Label(tray + "chickletModalShopShip(Clone)/lowerIconWidget/iconText"));
        // Counted before buying so that the later check is ships + 1, whatever the template holds.
        int ships = Game.ME["ships"].count;
        // Achievement 2 asks for 6 ships: not claimed with 5.
        Assert.Equal("0", Claim("2"));
        Tap(player, tray + "chickletModalShopShip(Clone)/sharedOrangeButton/button");
        Assert.Equal("Common Raptor", Label(Panel + "modalOohLala/textModalCaption"));
        Assert.Equal(1500, Game.ME.currency(Currency.CARBON));
        Assert.Equal(ships + 1, Game.ME["ships"].count);
        // With the sixth ship it is claimed (by the game's scan, or this claim) once, for its title.
        Claim("2");
        // The explicit claim's own code is not checked, since the game's scan may have claimed
        // first; claimed must be 1, and any further claim returns "0".
        Assert.Equal(1, Game.ME["achievements"][2].getInt("claimed"));
        Assert.Equal("0", Claim("2"));
        // The granted title is titles row 3, and its name is looked up through its type in the
        // titles table.
        Assert.Equal("Squadron Leader", TypeSelect.select("titles", Game.ME["titles"][3].getInt("type")).getString("name"));
        Assert.Equal(500, Game.ME.currency(Currency.CREDITS));
        Tap(player, Panel + "modalOohLala/hit");

        // Short of carbon, the server refuses the ship and the player is told so.
        Reload("currencies", "2", new JsonObject { ["amount"] = 100 });
        Tap(player, Top + "shop/icon");
        Tap(player, Panel + "modalShop/mainScreen/bottomRightBox");
        Tap(player, tray + "chickletModalShopShip(Clone)/sharedOrangeButton/button");
        // The server refuses with 100 carbon against the price of 500, and the ship count stays as
        // it was.
        Assert.Equal("not enough currency", Message());
        Assert.Equal(ships + 1, Game.ME["ships"].count);
        Tap(player, Panel + "modalGeneral/buttons/sharedGreyButton/button");
        Tap(player, Panel + "modalShop/sharedBackgroundLarge/sharedCloseButton/background");

        // The elite pack costs 2000 Immortalis, which the player lacks: nothing is bought, no pack to open.
        Tap(player, Top + "shop/icon");
        Tap(player, Panel + "modalShop/mainScreen/topLeftBox");
        // With 150 of CREDIT_FE, the pack box first opens this prompt, which is dismissed before
        // the tray is used.
        Assert.Equal("You have enough Pack Credits for a Standard Pack.", Message());
        Tap(player, Panel + "modalGeneral/buttons/sharedGreyButton/button");
        // The refused 0002 pack opens no message modal at all, and neither PACK nor CREDIT_FE
        // moves.
        Tap(player, tray + "0002/buyButton");
        Assert.Null(Modal.GetModal<ModalGeneral>());
        Assert.Equal(0, Game.ME.currency(Currency.PACK));
        Assert.Equal(150, Game.ME.currency(Currency.CREDIT_FE));

        // With two elite packs, one opened from the pack box leaves the elite prompt with one.
        Reload("currencies", "43", new JsonObject { ["type"] = 43, ["amount"] = 2 });
        Tap(player, Top + "shop/icon");
        Tap(player, Panel + "modalShop/mainScreen/topLeftBox");
        Assert.Equal("You have 2 elite packs. Open one now?", Message());
        // Two seconds of frames let the opened pack's items arrive; once their modal is closed,
        // the prompt returns with the count lowered by one.
        Tap(player, Yes, 2f);
        Assert.Equal("2 items received", Label(Panel + "modalItemsReceived/textModalRecieved"));
        Tap(player, Panel + "modalItemsReceived/sharedBackgroundLarge/sharedCloseButton/background");
        Assert.Equal("You have 1 elite pack. Open one now?", Message());
    }

    [Fact]
    public void ARealMoneyPurchaseFailsUnpaidAndIsGrantedOnlyWhenBilled()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        string buy = Panel + "modalSpecialSale/sharedOrangeButton/button";
        Tap(player, Top + "sales/icon");
        Tap(player, Panel + "modalSpecialSale/sharedRightSideArrowButton/rightButton");
        // Purchases aren't set to succeed here, so the right-hand real-money offer fails and
        // credits (500) and packs (0) stay unchanged.
        Tap(player, buy);
        Assert.Equal("The purchase did not go through. You have not been billed.", Message());
        Assert.Equal(500, Game.ME.currency(Currency.CREDITS));
        Assert.Equal(0, Game.ME.currency(Currency.PACK));

        Tap(player, Yes);
        // The switch is static and is on only for these taps; the finally block turns it off even
        // if one of them fails.
        GoogleIAB.TestPurchasesSucceed = true;
        try
        {
            Tap(player, Top + "sales/icon");
            Tap(player, Panel + "modalSpecialSale/sharedRightSideArrowButton/rightButton");
            Tap(player, buy, 2f);
        }
        finally
        {
            GoogleIAB.TestPurchasesSucceed = false;
        }
        Assert.Equal("Thank you for your purchase!", Message());
        // Billed, the offer grants 800 credits (500 to 1300) and one pack, and records one buy on
        // sales_assigned row 2.
        Assert.Equal(1300, Game.ME.currency(Currency.CREDITS));
        Assert.Equal(1, Game.ME.currency(Currency.PACK));
        Assert.Equal(1, Game.ME["sales_assigned"][2].getInt("buys"));
    }

    [Fact]
    public void TheWheelSpendsItsTokenElseCreditsAndGivesThePrizeItStopsOn()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        string wheel = Panel + "modalWheel/";
        Tap(player, Top + "wheel/icon");
        Assert.Equal("Fortune Wheel", Label(wheel + "textModalWheel"));
        // Index i holds currency i + 1, and index 3 holds the ship count, so before[subtype - 1]
        // below pairs with currency subtype.
        int[] before = { Game.ME.currency(1), Game.ME.currency(2), Game.ME.currency(3), Game.ME["ships"].count };
        // Eight seconds of frames let the spin finish before its result is read.
        Tap(player, wheel + "spinBox/spinButton", 8f);
        ModalWheel modal = Modal.GetModal<ModalWheel>();
        Assert.False(modal.locked);
        Assert.Equal(1, Game.ME.currency(40));
        // The prize comes from the tile the wheel stopped on: its payoutId is looked up in
        // wheel_drops.
        Dropper prize = new Dropper(TypeSelect.select("wheel_drops", modal.wheelTiles[modal.startTile].payoutId).getString("prize", false));
        if (prize.getType(0) == "ship")
        {
            Assert.Equal(before[3] + 1, Game.ME["ships"].count);
        }
        else
        {
            // Only the first drop is checked. For example, a drop of subtype 2 and amount 500 must
            // raise currency 2 from before[1] by 500. Subtypes outside 1 to 3 have no slot in
            // before.
            Assert.Equal(before[prize.getSubtype(0) - 1] + prize.getAmount(0), Game.ME.currency(prize.getSubtype(0)));
        }

        // Short of the video wheel's own spins, a spin costs credits once the player says yes; no ad, no video.
        int credits = Game.ME.currency(1);
        Tap(player, wheel + "right");
        Assert.Equal("Video Wheel", Label(wheel + "textModalWheel"));
        // With no video available, the ad box shows its not-available text and has no play button.
        Assert.NotNull(HeadlessPlayer.Existing(wheel + "adBox/textAdBoxNotAvailable"));
        Assert.Null(HeadlessPlayer.Existing(wheel + "adBox/buttonPlay"));
        Tap(player, wheel + "spinBox/spinButton");
        // The confirm prompt shows the price of x50 before anything is spent.
        Assert.Equal("x50", Label(Panel + "modalGeneral/sharedBackgroundSmall/background/upgradeDescriptionBox/cost/iconText"));
        Tap(player, Yes, 8f);
        Assert.Equal(credits - 50, Game.ME.currency(1));

        Advertisement.TestVideoAvailable = true;
        try
        {
            // Going left and back right redraws the video wheel while the video is marked
            // available.
            Tap(player, wheel + "left");
            Tap(player, wheel + "right");
            Tap(player, wheel + "adBox/buttonPlay");
        }
        finally
        {
            Advertisement.TestVideoAvailable = false;
        }
        Assert.NotNull(HeadlessPlayer.Existing(wheel + "adBox/textAdBoxAvailable"));

        // Short of both, the player's yes spins nothing.
        Reload("currencies", "1", new JsonObject { ["amount"] = 10 });
        Tap(player, wheel + "spinBox/spinButton");
        Tap(player, Yes);
        // The wheel stays unlocked and the 10 credits are untouched, so no spin started.
        Assert.False(modal.locked);
        Assert.Equal(10, Game.ME.currency(1));
    }

    // The default player last claimed the daily reward yesterday, with a streak of one day: the hub offers today's.
    [Fact]
    public void AVipPassBoughtWithCreditsExtendsTheVipAndItsTimerShowsTheTime()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        string vip = Panel + "modalVip/contStatus/";
        Tap(player, Top + "vip/background");
        Assert.Equal("Not active", Label(vip + "vipTimer"));
        Tap(player, vip + "timerPlus");
        Tap(player, Panel + "modalVipExtend/trayExtends/grid/chickletVIPExtend/use");
        Tap(player, Yes, 3f);
        // The pass takes the timer from Not active to 1 day for 100 credits (500 to 400).
        Assert.Equal("1 day", Label(vip + "vipTimer"));
        Assert.Equal(400, Game.ME.currency(Currency.CREDITS));
    }

    [Fact]
    public void TheDailyRewardIsDueOnceADayAndItsPointsBuyPrizes()
    {
        // Boots without InFleetHub, which would claim the reward itself, and waits for the hub
        // with the daily modal open.
        HeadlessPlayer player = TestGame.Start();
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER?.context is ContextFleet && Modal.GetModal<ModalDailyLoginReward>() != null, 30));
        string daily = Panel + "modalDailyLoginReward/";
        Assert.Equal("Login streak: 1 days", Label(daily + "dailyStreakCount"));
        // Today's claim is worth 20 of currency 48, and claiming raises the streak from 1 to 2.
        Assert.Equal("20", Label(daily + "claimButton/rewardText"));

        Tap(player, daily + "claimButton/button", 3f);
        Assert.Equal(20, Game.ME.currency(48));
        Assert.Equal(2, Game.ME.getDailyStreak());
        Assert.True(Game.ME.hasClaimedDailyRewardToday());
        Assert.Equal("Collected", Label(daily + "claimButton/rewardText"));

        int carbon = Game.ME.currency(Currency.CARBON);
        // reward0 spends 10 of those points (20 to 10) and gives 500 carbon once confirmed.
        Tap(player, daily + "bottom/reward0/currencyIcon");
        Tap(player, Yes);
        Assert.Equal(10, Game.ME.currency(48));
        Assert.Equal(carbon + 500, Game.ME.currency(Currency.CARBON));

        // Closed, it is not offered again that day.
        Tap(player, daily + "claimButton/button");
        // The wait requires a context object other than this one, so the final check runs against
        // a newly built hub.
        Context hub = Game.CONTROLLER.context;
        Game.CONTROLLER.toContext(Context.CONTEXT_MODE.FLEET);
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet && Game.CONTROLLER.context != hub, 5));
        Assert.Null(Modal.GetModal<ModalDailyLoginReward>());
    }
}
