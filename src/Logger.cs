/// <summary>
/// Named logger; only a logger at level DEBUG writes its messages to the engine log.
/// </summary>
public class Logger
{
    public enum LogLevel
    {
        DEBUG,
        NONE
    }

    private string name;
    private LogLevel level;

    public Logger(string name, LogLevel level)
    {
        this.name = name;
        this.level = level;
    }

    public void Debug(string message)
    {
        if (level == LogLevel.DEBUG)
        {
            UnityEngine.Debug.Log(name + ": " + message);
        }
    }
}
