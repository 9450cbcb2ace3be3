using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

public class BattleTests
{
    const string RaidButton = "UI Root/modalPanel/modalBattle/sharedBackgroundLarge/labe1/sharedOrangeButton/button";
    const string Continue = "UI Root/modalPanel/modalBattleSummary/continueButton/button";
    const string LadderPoints = "UI Root/modalPanel/modalBattleSummary/ladderPoints/";

    // The raid from the hub's battle button, against the player whose fleet's power is nearest (the three corsairs
    // of user 902); the player's crafts shown in the tray until deployed.
    static HeadlessPlayer StartRaid()
    {
        HeadlessPlayer player = InSettledHub();
        player.Execute("tap UI Root/screenMain/bottomRight/battleButton/button");
        player.Execute("tap " + RaidButton);
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBattle && BaseItem.ENEMY_SHIPS.Count == 3, 5));
        Assert.Equal("902", Game.CONTROLLER.contextBattle.host.id);
        return player;
    }

    // The hub after the player has waited half a second (of real time): its first requests (the fleet slots'
    // unlocks) have been answered.
    static HeadlessPlayer InSettledHub()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("wait 0.5");
        return player;
    }

    static BaseShip[] Enemies => BaseItem.ENEMY_SHIPS.OfType<BaseShip>().ToArray();

    static void Destroy(BaseItem item) => new DamageDealer(new DamageAmount(1000), item.gameObject, item.gameObject, false);

    // The summary's continue button once it takes taps (after the stars have shown).
    static bool ContinueShown() => HeadlessPlayer.Existing(Continue)?.GetComponentsInChildren<UIEventListener>().Length > 0;

    // Sector 5 (the first without stars) from the hub's sector button: two short waves of corsairs against three
    // pylons; a tap on the battle area's ground deploys the fleet. All pylons standing give 3 stars and the sector's
    // whole reward, and sector 6 becomes the current one.
    [Fact]
    public void ASectorBattleIsFoughtFromTheHubToItsSummaryAndBack()
    {
        HeadlessPlayer player = InSettledHub();
        int credits = Game.ME.currency(1);
        player.Execute("tap UI Root/screenMain/bottomRight/sectorButton/button");
        player.Execute("tap UI Root/modalPanel/modalSector/sharedBackgroundLarge/background/sharedTrayV/grid/chickletSectorLarge(Clone)/background/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBattle, 5));
        Assert.Equal(5, Game.CONTROLLER.contextBattle.sector);
        Assert.Equal(3, Game.CONTROLLER.context.getModule<BattleStars>().starCount());

        player.Execute("tap BaseArea/meshMaker");
        Assert.True(TestGame.RunUntil(ContinueShown, 20));
        Assert.Equal("Victory", Label("UI Root/modalPanel/modalBattleSummary/textModalTitle"));
        Assert.Equal(3, Game.ME["sectors"][5].getInt("most_stars"));
        Assert.Equal(credits + 100, Game.ME.currency(1));

        player.Execute("tap " + Continue);
        player.Execute("tap " + Continue);
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet, 5));
        player.Execute("tap UI Root/screenMain/bottomRight/sectorButton/button");
        Assert.Equal("6", Label("UI Root/modalPanel/modalSector/sharedBackgroundLarge/background/sharedTrayV/grid/chickletSectorLarge(Clone)/numberText"));
    }

    // With sectors 5 and 6 won (on the server, then loaded again), the prize sector is the current one: its claim gives
    // its drop set's 1500 carbon and 2 XP cards, and it shows as claimed.
    [Fact]
    public void ThePrizeSectorAfterTheWonSectorsIsClaimed()
    {
        const string Grid = "UI Root/modalPanel/modalSector/sharedBackgroundLarge/background/sharedTrayV/grid/";
        HeadlessPlayer player = InSettledHub();
        foreach (int sector in new[] { 5, 6 })
            GameServer.TestPut(Game.ME.id, "sectors", sector.ToString(), new System.Text.Json.Nodes.JsonObject { ["type"] = sector, ["most_stars"] = 3 });
        bool reloaded = false;
        Game.CONTROLLER.server.GetMe(s => reloaded = true, false);
        Assert.True(TestGame.RunUntil(() => reloaded, 10));
        int carbon = Game.ME.currency(2);
        player.Execute("tap UI Root/screenMain/bottomRight/sectorButton/button");
        Assert.Equal("Claim", Label(Grid + "chickletSectorLarge/background/sharedOrangeButton/button/textButtonAttack"));
        player.Execute("tap " + Grid + "chickletSectorLarge/background/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.ME.currency(2) == carbon + 1500, 5));
        Assert.Equal("2 items received", Label("UI Root/modalPanel/modalItemsReceived/textModalRecieved"));
        Assert.Equal("Claimed", Label(Grid + "chickletSectorSmall/textChickletTitle"));
    }

    // The battle screen's fleet choice lists the player's fleets; the one picked is the fleet that the battle uses.
    [Fact]
    public void TheFleetForABattleIsPickedFromTheFleetList()
    {
        HeadlessPlayer player = InSettledHub();
        Tap(player, "UI Root/screenMain/bottomRight/battleButton/button");
        Tap(player, "UI Root/modalPanel/modalBattle/sharedBackgroundLarge/lowerBanner/sharedGreyButton/button");
        Tap(player, "UI Root/modalPanel/modalSelectFleet/sharedTrayV/grid/chickletSelectFleet/sharedGreyButton/button#2");
        Assert.Equal("Using Fleet 2", Label("UI Root/modalPanel/modalBattle/textModalFleet"));
    }

    [Fact]
    public void ARaidIsFoughtFromTheHubToItsSummaryAndBack()
    {
        HeadlessPlayer player = StartRaid();
        GameServer.TestPut(Game.ME.id, "ladders", "1", new System.Text.Json.Nodes.JsonObject { ["id"] = 1, ["score"] = 0 });
        Assert.NotNull(HeadlessPlayer.Existing("UI Root/uIScreenBattleNew/bottom/bottomLeft/lineGuideShip/ship/trayShip/grid/0001"));
        Assert.Equal(BattleState.STATE.PRE_BATTLE, Game.CONTROLLER.context.getModule<BattleState>().state);

        // A tap on the battle area where the enemy is deploys the fleet there; it destroys the corsairs.
        player.Execute("tap BaseArea/Players/902/Fleet_1/corsair");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context.getModule<BattleState>().state == BattleState.STATE.BATTLE, 1));
        Assert.True(TestGame.RunUntil(ContinueShown, 20));
        Assert.Equal(WinLossManager.Status.Win, Game.CONTROLLER.context.getModule<WinLossManager>().status);
        Assert.Equal("Victory", Label("UI Root/modalPanel/modalBattleSummary/textModalTitle"));
        Assert.Equal("100%", Label("UI Root/modalPanel/modalBattleSummary/sharedBlueLineWithText/textModalDamage"));

        // The corsairs hid 5 of currency 5 and 2 of currency 6 each; the raid spent one of the day's 5 chances.
        Assert.Equal(15, Game.ME.currency(5));
        Assert.Equal(6, Game.ME.currency(6));
        Assert.Equal(4, Game.ME.currency(ResolveChances.CHANCES));
        // The raid ladder, joined, gets the share of the enemy destroyed in points.
        Assert.Equal("Raid Ladder", Label(LadderPoints + "name"));
        Assert.Equal("100 points", Label(LadderPoints + "points"));
        Assert.Equal(100, Game.ME["ladders"][1].getInt("score"));

        // The first tap on continue reveals the loot, the second goes home.
        player.Execute("tap " + Continue);
        player.Execute("tap " + Continue);
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet, 5));
        Assert.NotNull(HeadlessPlayer.Existing("UI Root/screenMain/bottomRight/battleButton/button"));
    }

    [Fact]
    public void RaidStarsFollowTheShareOfEnemyShipsDestroyedAndAllDestroyedWins()
    {
        StartRaid();
        BattleStars stars = Game.CONTROLLER.context.getModule<BattleStars>();
        WinLossManager result = Game.CONTROLLER.context.getModule<WinLossManager>();
        BaseShip[] enemies = Enemies;
        Assert.Equal(0, stars.starCount());

        Destroy(enemies[0]);
        Assert.Equal(1, stars.starCount());
        Destroy(enemies[1]);
        Assert.Equal(2, stars.starCount());
        Assert.Equal(WinLossManager.Status.Incomplete, result.status);

        Destroy(enemies[2]);
        Assert.Equal(3, stars.starCount());
        Assert.Equal(WinLossManager.Status.Win, result.status);
        Assert.Equal(BattleState.STATE.POST_BATTLE, Game.CONTROLLER.context.getModule<BattleState>().state);
        Assert.True(TestGame.RunUntil(() => Modal.GetModal<ModalBattleSummary>() != null, 5));
    }

    [Fact]
    public void ARaidIsLostWhenTheDeployedFleetIsDestroyed()
    {
        HeadlessPlayer player = StartRaid();
        GameServer.TestPut(Game.ME.id, "ladders", "1", new System.Text.Json.Nodes.JsonObject { ["id"] = 1, ["score"] = 0 });
        player.Execute("tap BaseArea/Players/902/Fleet_1/corsair");
        EngineLoop.Frame();
        BaseCraft[] mine = BaseItem.ALL.OfType<BaseCraft>().Where(c => c.friendly).ToArray();
        Assert.Equal(5, mine.Length);

        foreach (BaseCraft craft in mine.Skip(1))
        {
            Destroy(craft);
        }
        Assert.Equal(WinLossManager.Status.Incomplete, Game.CONTROLLER.context.getModule<WinLossManager>().status);
        Destroy(mine[0]);
        Assert.Equal(WinLossManager.Status.Loss, Game.CONTROLLER.context.getModule<WinLossManager>().status);
        Assert.Equal(0, Game.CONTROLLER.context.getModule<BattleStars>().starCount());

        // The summary shows the defeat; the lost host ship waits for its repair.
        Assert.True(TestGame.RunUntil(ContinueShown, 5));
        Assert.Equal("Defeat", Label("UI Root/modalPanel/modalBattleSummary/textModalTitle"));
        Assert.True(Game.ME["ships"][1].getInt("destroy_time") > 0);
        // A lost raid gives the joined ladder no points.
        Assert.Null(HeadlessPlayer.Existing(LadderPoints.TrimEnd('/')));
    }

    [Fact]
    public void DamageIsTakenFromPlatingWithDodgesAndCriticalsRolledByTheBattlesSeededRandom()
    {
        // No craft has fired yet: the rolls are the first of the seeded sequence, .40, .90, .32 and .95.
        StartRaid();
        BaseShip attacker = Enemies[0], target = Enemies[1];
        float plating = target.vitals.plating.value;

        Assert.Equal(10f, new DamageDealer(new DamageAmount(10), target.gameObject, attacker.gameObject, false).dealt);
        Assert.Equal(plating - 10, target.vitals.platingRemaining);

        // A dodge chance of 100 is capped at 50%: .40 dodges, .90 does not.
        target.vitals.dodgeChance.baseValue = 100;
        Assert.Equal(0f, new DamageDealer(new DamageAmount(10), target.gameObject, attacker.gameObject).dealt);
        Assert.Equal(10f, new DamageDealer(new DamageAmount(10), target.gameObject, attacker.gameObject).dealt);

        // A critical chance of 100 is capped at 75%: .32 doubles the attack's damage, .95 does not.
        attacker.vitals.criticalHitChance.baseValue = 100;
        DamageAmount critical = attacker.vitals.damage(true, target);
        Assert.True(critical.crit);
        Assert.Equal(2 * attacker.vitals.damagePerAttack.value, critical.damage);
        Assert.False(attacker.vitals.damage(true, target).crit);

        // The target halves a critical's damage (to 20, more than the plating left): the hit takes what is left.
        target.vitals.dodgeChance.baseValue = 0;
        target.vitals.criticalHitDamageReduction.baseValue = 50;
        float left = target.vitals.platingRemaining;
        Assert.InRange(left, 1f, 19f);
        Assert.Equal(left, new DamageDealer(new DamageAmount(40, true), target.gameObject, attacker.gameObject).dealt);
        Assert.True(target.vitals.isDestroyed);
    }
}
