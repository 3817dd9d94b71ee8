/// <summary>
/// A server the game can sign in to.
/// </summary>
public class ServerData
{
    public string ServerName;
    /// <summary>
    /// With its scheme, e.g. http://127.0.0.1.
    /// </summary>
    public string Hostname;
    public string Port;
    public string ApiId;
    public string ApiSecret;
}
