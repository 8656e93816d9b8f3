/*
 * Runs one typed command at a time against a built Scene and answers with Status, a one-line
 * summary of screens, crossings, cars, trains and level buttons. Do splits the line and calls
 * Input.Tap, a GameManager or level-button handler, or a FirebaseMessaging delivery call. Time
 * moves only when a command calls Engine.Frame: once after a tap, or many times in Wait. The
 * button commands run no frame, and Press lets a handler run only while one of its screens is
 * active.
 */
using System;
using System.Globalization;
using System.Linq;
using Firebase.Messaging;
using UnityEngine;

/// <summary>
/// Passes on the player's typed commands: taps, the buttons of the screen that shows, time, and
/// the push service's token and messages.
/// </summary>
public class Player
{
    /// <summary>
    /// Length of one frame, 1/30 s; Wait(1.0f) runs round(1.0 / (1/30)) = 30 frames.
    /// </summary>
    public const float FrameTime = 1.0f / 30.0f;

    private readonly Scene Scene;

    public Player(Scene scene)
    {
        Scene = scene;
    }

    /// <summary>
    /// Carries out one command line and answers with the status line, or with why it did nothing.
    /// </summary>
    public string Do(string line)
    {
        // Runs of spaces give no empty words; a blank line leaves words empty, so words[0] throws
        // IndexOutOfRangeException and Do returns the usage line.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        GameManager gm = Scene.Manager;
        try
        {
            switch (words[0])
            {
                case "tap":
                    // One frame runs after the tap, so the returned status is read after that
                    // frame.
                    Input.Tap(Number(words[1]), Number(words[2]));
                    Engine.Frame(FrameTime);
                    return Status();
                case "wait":
                    Wait(Number(words[1]));
                    return Status();
                case "play":
                    return Press(gm.SHowLevelSelection, gm.UI_MainMenu);
                case "level":
                    // Scene.Build names the buttons Level1 to Level3 and the match is exact, so
                    // "level 4" or "level 01" finds none.
                    Game_LevelButton button = Scene.Buttons.FirstOrDefault(b => b.name == "Level" + words[1]);
                    if (button == null)
                        return "level: no button Level" + words[1];
                    return Press(button.LevelButtonPressed, gm.UI_LevelSelection);
                case "pause":
                    return Press(gm.PauseTheGame, gm.UI_InGame, gm.UI_PauseMenu);
                case "replay":
                    return Press(gm.ReplayLevel, gm.UI_LevelFailed);
                case "next":
                    return Press(gm.NextLevel, gm.UI_LevelFinished);
                case "menu":
                    return Press(gm.BackToMainMenu, gm.UI_PauseMenu, gm.UI_LevelFailed, gm.UI_LevelFinished);
                case "token":
                    FirebaseMessaging.DeliverToken(words[1]);
                    return Status();
                case "message":
                    // The second word is the title, and the rest, joined by single spaces, is the
                    // body; "message Hi" gives an empty body.
                    FirebaseNotification notification = new FirebaseNotification { Title = words[1], Body = string.Join(" ", words.Skip(2)) };
                    FirebaseMessaging.DeliverMessage(new FirebaseMessage { Notification = notification });
                    return Status();
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            // Only a missing word or an unparsable number lands here; any other exception escapes
            // Do.
            return "usage: tap X Y | wait S | play | level N | pause | replay | next | menu | token T | message TITLE BODY";
        }
        return "unknown command: " + line;
    }

    public void Wait(float seconds)
    {
        // Rounds to whole frames: 0.01 s gives 0.3, which rounds to 0, so no frame runs.
        for (int i = 0; i < Math.Round(seconds / FrameTime); i++)
            Engine.Frame(FrameTime);
    }

    // A button works only while its screen shows.
    private string Press(Action button, params GameObject[] screens)
    {
        if (!screens.Any(s => s.activeSelf))
            return "that button is not on the screen that shows";
        button();
        return Status();
    }

    public string Status()
    {
        GameManager gm = Scene.Manager;
        GameObject[] screens = { gm.UI_MainMenu, gm.UI_LevelSelection, gm.UI_InGame, gm.UI_Tutorial, gm.UI_PauseMenu, gm.UI_LevelFinished, gm.UI_LevelFailed };
        bool[] closed = { gm.CrossingClosed_1, gm.CrossingClosed_2, gm.CrossingClosed_3, gm.CrossingClosed_4 };
        // activeInHierarchy leaves out UI_Tutorial whenever UI_InGame, its parent in Scene.Build,
        // is inactive, even if the tutorial's own flag is set.
        string status = "screens: " + string.Join(" ", screens.Where(s => s.activeInHierarchy).Select(s => s.name))
            + " | label " + gm.CarsLeft.text + " | crossings";
        for (int i = 0; i < 4; i++)
            status += " " + (i + 1) + (closed[i] ? " closed" : " open") + " (" + Scene.Barriers[i].State + ")";
        Car[] cars = gm.Cars_Pool.Where(c => c.gameObject.activeSelf).ToArray();
        status += " | cars " + cars.Length + " (" + cars.Count(c => c.CarStopTrigger > 0) + " waiting)"
            + " | trains " + gm.Trains_Pool.Count(t => t.gameObject.activeSelf);
        // Each button is marked locked when its child named LevelLock is active.
        if (gm.UI_LevelSelection.activeSelf)
            status += " | buttons " + string.Join(", ", Scene.Buttons.Select(b => b.lvlnum.text + (b.transform.Find("LevelLock").gameObject.activeSelf ? " locked" : " open")));
        return status;
    }

    private static float Number(string word)
    {
        // InvariantCulture makes "1.5" parse under any locale; "1,5" throws FormatException, which
        // Do turns into the usage line.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }
}
