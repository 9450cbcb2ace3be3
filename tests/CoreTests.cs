/*
 * Tests for the engine core. A TickingTimer driven by EngineLoop must tick at its interval a set
 * number of times and then call its end callback. Switching the controller's context must build
 * the new fleet context with its modules and tear down the old hub context.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoreTests
{
    [Fact]
    public void TickingTimerTicksOnTheFramesThenEnds()
    {
        TestGame.InFleetHub();
        List<float> ticks = new List<float>();
        bool done = false;
        new TickingTimer(0.5f, 3, () => done = true, () => ticks.Add(Time.time));
        // This timer is disposed before any frame runs, so its callbacks never fire; a -1 in ticks
        // or done set back to false would show that they had.
        TickingTimer stopped = new TickingTimer(0.5f, 0, () => done = false, () => ticks.Add(-1f));
        stopped.dispose();

        // With a 0.5 s interval, 1.2 s holds ticks near 0.5 s and 1.0 s, so there are two and the
        // timer is not done; one more second brings the third tick and the end callback.
        EngineLoop.RunSeconds(1.2f);
        Assert.Equal(2, ticks.Count);
        Assert.False(done);
        EngineLoop.RunSeconds(1f);
        Assert.Equal(3, ticks.Count);
        Assert.True(done);
        Assert.InRange(ticks[1] - ticks[0], 0.45f, 0.55f);
    }

    [Fact]
    public void ToContextBuildsTheNewContextAndDisposesTheOld()
    {
        TestGame.InFleetHub();
        ContextFleet hub = Game.CONTROLLER.contextFleet;
        FleetHubState hubState = hub.getModule<FleetHubState>();

        Game.CONTROLLER.viewFleet("2");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context != hub && Game.CONTROLLER.context != null));

        ContextFleet visit = Game.CONTROLLER.contextFleet;
        Assert.Equal("2", visit.who.id);
        Assert.True(visit.isViewing);
        Assert.NotNull(visit.getModule<UIManagerVisit>());
        Assert.NotNull(visit.getModule<FleetHubState>().state);
        // The old hub's FleetHubState has its state cleared, and the module is no longer reachable
        // from the hub.
        Assert.Null(hubState.state);
        Assert.Null(hub.getModule<FleetHubState>());
        Assert.Equal((int)Context.CONTEXT_MODE.FLEET, PlayerPrefs.GetInt("lastRequestedContext", -1));
    }
}
