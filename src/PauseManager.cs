/*
 * Keeps a nested pause counter per PauseType, so several callers can pause the same kind of
 * activity and it resumes only once each of them has unpaused. start must run once before any
 * other counter method, because it fills the dictionary that every lookup relies on; a second call
 * would throw on the duplicate keys. The time-scale methods set Time.timeScale directly and are
 * independent of the counters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class PauseManager : IModule
{
    public enum PauseType
    {
        Damage,
        Movemenet,
        Fire,
        CameraMove
    }
    
	/// <summary>
	/// Counts are floored at zero. Calling pause(Damage) twice and unpause(Damage) once leaves
	/// Damage paused, and extra unpauses never make a count negative.
	/// </summary>
	private Dictionary<PauseType, int> pauseCount = new Dictionary<PauseType, int>();
	
    private float defaultTimeScale = 1;
    
    public PauseManager()
    {
    }
    
    public void start()
    {
        foreach (PauseType pauseType in Enum.GetValues(typeof(PauseType)))
            pauseCount.Add(pauseType, 0);
    }
    
    public void pause(PauseType type)
    {
        pauseCount[type]++;
    }

    public void pause()
    {
        foreach (PauseType pauseType in Enum.GetValues(typeof(PauseType)))
        {
            pauseCount[pauseType]++;
        }
    }
	
    public void unpause(PauseType type)
    {
        pauseCount[type]--;
        if (pauseCount[type] < 0)
            pauseCount[type] = 0;
    }
    
    public void unpause()
    {
        foreach (PauseType pauseType in Enum.GetValues(typeof(PauseType)))
        {
            pauseCount[pauseType]--;
            if (pauseCount[pauseType] < 0)
                pauseCount[pauseType] = 0;
        }
    }

    public void dispose()
    {
        unpauseOverride();
    }

    /// <summary>
    /// Clears every counter at once, however many pauses are outstanding.
    /// </summary>
    public void unpauseOverride()
    {
        foreach (PauseType pauseType in Enum.GetValues(typeof(PauseType)))
        {
            pauseCount[pauseType] = 0;
        }
    }
    
    public bool isPaused(PauseType type)
    {
        return pauseCount[type] > 0;
    }
    
    public bool isAnyPaused()
    {
        foreach (PauseType pauseType in Enum.GetValues(typeof(PauseType)))
            if (isPaused(pauseType)) { return true; }
        return false;
    }
    
    public void printPauseState()
    {
        foreach (PauseType pauseType in Enum.GetValues(typeof(PauseType)))
            Debug.Log(pauseType.ToString() + " " + pauseCount[pauseType]);
    }
    
    public void pauseTimeScale()
    {
        Time.timeScale = 0;
    }
    
    public void unpauseTimeScale()
    {
        // Restores a scale of exactly 1.
        Time.timeScale = 1;
    }
}
