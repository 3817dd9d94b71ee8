// Stand-in for the game's exercise server: a plain replacement answering from data/, not a rebuild of the real server.

/// <summary>Command line entry: starts the stand-in server and pushes every stdin line to the connected games.</summary>
static class Program
{
    static async Task Main(string[] args)
    {
        string url = "http://127.0.0.1:5080";
        for (int i = 0; i < args.Length; i++)
            if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
            else if (args[i].StartsWith("--urls=")) url = args[i]["--urls=".Length..];

        await using var server = await StandInServer.StartAsync(url);
        Console.WriteLine($"Stand-in exercise server listening on {server.BaseAddress} (type a line to push it to the games, Ctrl+C to stop)");
        _ = Task.Factory.StartNew(() => ReadStdin(server), TaskCreationOptions.LongRunning);
        await server.WaitForShutdownAsync();
    }

    // Every non-empty stdin line is pushed verbatim to every connected game socket.
    // Lines the game understands:
    //   remote on | remote off        teacher takes / releases remote control
    //   status exercise=<id> rotation=<angle>,<x>,<y>,<z> zoom=<z> sequence=<from>,<to>
    //                                 any subset of the key=value parts, e.g. "status zoom=1.5"
    //   mount <groupId>               mount that classroom group in the games, e.g. "mount g-class-7a"
    //   path <groupId> [<groupId>...] refresh the folder at that path (mounted classroom group id, then subfolder ids)
    //   new                           new personal exercises: the server first moves the "pending" exercises of
    //                                 the personal group tree (data/groups.json) into their group's exercise list
    // Unknown lines are pushed as well (the game ignores them). End of input does not stop the server.
    static void ReadStdin(StandInServer server)
    {
        while (Console.ReadLine() is string line)
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            int reached = server.PushAsync(line).GetAwaiter().GetResult();
            Console.WriteLine($"pushed to {reached} game(s): {line}");
        }
    }
}
