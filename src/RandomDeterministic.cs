using UnityEngine;
using System;

//random generator for our game to use
//uses System.Random with a seed of 1234
public class RandomDeterministic : IModule {

  private System.Random _seeded;

  public RandomDeterministic()
  {
    // Fixed seed, so every instance returns the same sequence of values.
    _seeded = new System.Random(1234);

  }

  public void start()
  {
  }

  public double get
  {
    get
    {
      return _seeded.NextDouble();
    }
  }

  public void dispose()
  {
  }
}
