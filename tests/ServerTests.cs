/*
 * Exercises the client's server layer against a local test server: login, type data loading,
 * loading the player and deleting a row. The constructor starts the server, points the client at
 * it through an environment variable and resets the engine loop, and Dispose stops both, so each
 * test gets its own server and prefs file. Run and LogIn send a request with a callback and pump
 * the engine until it fires; LogIn also stores the session's user and auth in Config for the
 * requests that follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class ServerTests : IDisposable
{
    public ServerTests()
    {
        // A fresh prefs file for each test instance keeps values saved by one test from reaching
        // the next.
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid() + ".json");
        Environment.SetEnvironmentVariable("GAME_PLAYER_TEMPLATE", null);
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", GameServer.Start());
        EngineLoop.Reset();
        Paradigm.SEND_EVENTS = true;
        // The entry component without its start-up: the tests drive the login themselves.
        new GameObject("Socket").AddComponent<Game>().enabled = false;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        GameServer.Stop();
    }

    private static ServerRequest Run(Action<Action<ServerRequest>> send)
    {
        ServerRequest reply = null;
        send(s => reply = s);
        // The reply is polled for up to 10, failing the test if the callback never fires.
        Assert.True(EngineLoop.RunUntil(() => reply != null, 10));
        return reply;
    }

    private static PublishingSession LogIn()
    {
        PublishingSession session = null;
        new PublishingEngine(s => session = s);
        Assert.True(EngineLoop.RunUntil(() => session != null, 10));
        Config.USER_ID = session.userId;
        Config.AUTH = session.auth;
        return session;
    }

    [Fact]
    public void LoginTypesAndProfileFillTheModel()
    {
        PublishingSession session = LogIn();
        Assert.Equal(PublishingSession.ConnectedState.Connected, session.getConnectionState(PublishingEngine.AuthenticationPlatform.DeviceID));
        Assert.Equal(PublishingSession.ConnectedState.NotConnected, session.getConnectionState(PublishingEngine.AuthenticationPlatform.Facebook));
        Assert.Equal(session.userId, LogIn().userId);

        ServerRequest types = Run(cb => new TypeDataLoader(cb));
        Assert.Equal(session.userId, Convert.ToString(types.parsed["me"]));
        Assert.NotNull(TypeSelect.select("languages").where("code", "en").first());

        Run(cb => Game.CONTROLLER.server.GetMe(cb, true));
        // GetMe has filled the model, so the user row is found by the session's id.
        User me = Game.MODEL.get(session.userId, "user") as User;
        Assert.Equal("Captain " + session.userId, me.nameOnly);
        Assert.Equal(1, me.defaultFleet.getInt("id"));
        Assert.Equal("ships", me["fleet_slots"]["1|1"].getString("contains_type"));
        Assert.Equal(3, me.fleetSize(1));
    }

    [Fact]
    public void TableWithUnchangedHashIsNotSentAgain()
    {
        LogIn();
        Assert.True((Run(cb => new TypeDataLoader(cb)).parsed["types"] as Dictionary<string, object>).ContainsKey("languages"));

        // The second load sends nothing for unchanged tables, yet the three languages of the first
        // load stay selectable.
        ServerRequest again = Run(cb => new TypeDataLoader(cb));
        Assert.Empty(again.parsed["types"] as Dictionary<string, object>);
        Assert.Equal(3, TypeSelect.select("languages").getCount());
    }

    [Fact]
    public void DeletingReplyRemovesTheRowAndRaisesDelete()
    {
        User me = Game.MODEL.get(LogIn().userId, "user") as User;
        Run(cb => Game.CONTROLLER.server.GetMe(cb, true));
        ParadigmRow deleted = null;
        // The handler is attached before the destroy request so the DELETE raised by its reply is
        // caught; Assert.Same checks it is the very row object.
        me["ships"].DELETE += (sender, e) => deleted = e.row;
        ParadigmRow ship = me["ships"]["3"];

        Run(cb => Game.CONTROLLER.server.ItemDestroy(ship, cb));
        Assert.Same(ship, deleted);
        Assert.Null(me["ships"]["3"]);
    }
}
