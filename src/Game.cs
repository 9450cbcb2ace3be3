using System;
using UnityEngine;

/// <summary>
/// The entry component that the first scene holds on its "Socket" object: it sets up the model, the controller and
/// the load event, then runs the start-up.
/// </summary>
public class Game : Socket
{
    public static Game SINGLETON;
    public static GameController CONTROLLER;
    public static Paradigm MODEL;
    public static User ME;
    public static PublishingAnalyticsEvent LOAD_EVENT;
    public static DateTime LOAD_EVENT_START;

    protected new void Awake()
    {
        base.Awake();
        SINGLETON = this;
        LOAD_EVENT_START = DateTime.Now;
        LOAD_EVENT = PublishingAnalyticsEvent.withName("load");
        MODEL = new Paradigm();
        CONTROLLER = new GameController();
    }

    private void Start()
    {
        new BootStrap();
    }
}
