using System;

/// <summary>
/// The start: registers the scenes, loads "MainMenu" and turns each typed line into input for the frame loop.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        GameSession session = new GameSession(Console.Out);
        session.Start();
        string line;
        while (!session.Ended && (line = Console.ReadLine()) != null)
        {
            session.Execute(line);
        }
        session.Stop();
        return 0;
    }
}
