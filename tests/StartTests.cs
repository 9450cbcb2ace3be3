/*
 * Checks that a plain boot lands in the fleet hub, with hub state built, this player as its owner,
 * and at least one fleet.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void TheStartBootsIntoTheFleetHub()
    {
        TestGame.InFleetHub();
        Assert.Equal(Context.CONTEXT_MODE.FLEET, Game.CONTROLLER.context.mode);
        Assert.NotNull(Game.CONTROLLER.contextFleet.getModule<FleetHubState>().state);
        Assert.Same(Game.ME, Game.CONTROLLER.contextFleet.who);
        Assert.True(Game.ME["fleets"].count > 0);
    }
}
