using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// One engine for the whole process: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example's level after its opening fade, driven by the player's commands, with what the run
/// logs.
/// </summary>
public sealed class Run : IDisposable
{
    public readonly Scene Scene;
    public readonly Player Player;
    public readonly GameManager Gm;
    private readonly StringWriter Log = new StringWriter();
    private readonly TextWriter Console0 = Console.Out;

    public Run()
    {
        Console.SetOut(Log);
        Scene = Scene.Build(1);
        Player = new Player(Scene);
        Gm = Scene.Manager;
        Player.Wait(1.0f);
    }

    public string Logged
    {
        get { return Log.ToString(); }
    }

    public string Do(string command)
    {
        return Player.Do(command);
    }

    public Car[] ActiveCars
    {
        get { return Gm.Cars_Pool.Where(c => c.gameObject.activeSelf).ToArray(); }
    }

    public bool WaitUntil(Func<bool> condition, float seconds)
    {
        for (int i = 0; i < seconds / Player.FrameTime && !condition(); i++)
            Engine.Frame(Player.FrameTime);
        return condition();
    }

    public void StartLevel(int number)
    {
        Do("play");
        Do("level " + number);
        Player.Wait(1.0f);
    }

    public string TapBarrier(int crossing)
    {
        return Do("tap " + (Scene.Roads[crossing - 1] + 3) + " -5");
    }

    public void TapAllBarriers()
    {
        for (int i = 1; i <= 4; i++)
            TapBarrier(i);
    }

    // No more trains on this level; waits until the last one has gone.
    public void StopTrains()
    {
        Gm.MaxActiveTrains[Gm.Level] = 0;
        Assert.True(WaitUntil(() => Gm.Trains_Pool.All(t => !t.gameObject.activeSelf), 90));
    }

    // Holds the cars while the trains go, then lets every car over until the target is reached.
    public void FinishLevel()
    {
        TapAllBarriers();
        StopTrains();
        TapAllBarriers();
        Assert.True(WaitUntil(() => Gm.UI_LevelFinished.activeSelf, 120));
    }

    public void Dispose()
    {
        Console.SetOut(Console0);
    }
}
