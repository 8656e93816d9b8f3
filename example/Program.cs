using System;

/// <summary>
/// Starts the game in a terminal: builds the level, runs the opening fade, then takes one command
/// a line until the input ends or says quit.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Player player = new Player(Scene.Build(Environment.TickCount));
        player.Wait(1.0f);
        Console.WriteLine(player.Status());

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            if (line.Trim().Length > 0)
                Console.WriteLine(player.Do(line));
        }
    }
}
