using System;

/// <summary>
/// The start: registers the scenes, loads "MainMenu" (or the scene named by the first argument) and turns each
/// typed line into input for the frame loop.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        GameSession session = new GameSession(Console.Out);
        session.Start(args.Length > 0 ? args[0] : "MainMenu");
        string line;
        while (!session.Ended && (line = Console.ReadLine()) != null)
        {
            session.Execute(line);
        }
        session.Stop();
        return 0;
    }
}
