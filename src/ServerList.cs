/*
 * Holds the servers the game can sign in to: a fixed list read from the servers resource, followed
 * by the servers added at run time, which are kept in servers.json in the persistent data folder.
 * The single instance reads both lists on first use. Every add or remove rewrites that file with
 * the whole added list, so the next start reads it back.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The known servers: those in the data file servers.json, then those the player added, which are kept for
/// the next start.
/// </summary>
public class ServerList
{
    private const string FILE_NAME = "servers.json";

    private static ServerList instance;

    private List<ServerData> internalServers = new List<ServerData>();
    private List<ServerData> knownServers;

    public static ServerList Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ServerList();
            }
            return instance;
        }
    }

    private ServerList()
    {
        knownServers = JsonConvert.DeserializeObject<List<ServerData>>(Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(FILE_NAME)).text);
        if (File.Exists(AddedServersPath))
        {
            // A file holding the JSON null deserializes to null, and the empty list is then kept.
            internalServers = JsonConvert.DeserializeObject<List<ServerData>>(File.ReadAllText(AddedServersPath)) ?? internalServers;
        }
    }

    private static string AddedServersPath
    {
        get { return Path.Combine(Application.persistentDataPath, FILE_NAME); }
    }

    public List<ServerData> Servers
    {
        get
        {
            List<ServerData> servers = new List<ServerData>(knownServers);
            servers.AddRange(internalServers);
            return servers;
        }
    }

    public void AddInternalServer(ServerData server)
    {
        internalServers.Add(server);
        File.WriteAllText(AddedServersPath, JsonConvert.SerializeObject(internalServers, Formatting.Indented));
    }

    public void RemoveInternalServer(ServerData server)
    {
        // ServerData does not override Equals, so only that very instance, such as one taken from
        // Servers, is removed. The file is rewritten even when nothing matched.
        internalServers.Remove(server);
        File.WriteAllText(AddedServersPath, JsonConvert.SerializeObject(internalServers, Formatting.Indented));
    }
}
