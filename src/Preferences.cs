using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The player's settings: server and sign-in, language, data protection, vibration and the open menu path.
/// Saved as a file under persistentDataPath and read back on the next start.
/// </summary>
public class Preferences
{
    private const string FILE_NAME = "preferences.json";

    private static Preferences instance;

    public WebPreferences WebPreferences = new WebPreferences();
    public LangPreferences LangPreferences = new LangPreferences();
    public DataProtectionPreferences DataProtectionPreferences = new DataProtectionPreferences();
    public VibPreferences VibPreferences = new VibPreferences();
    public List<string> ActiveMenuPath = new List<string>();

    public static Preferences Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Load();
            }
            return instance;
        }
    }

    private static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, FILE_NAME); }
    }

    private static Preferences Load()
    {
        if (File.Exists(FilePath))
        {
            try
            {
                Preferences loaded = JsonConvert.DeserializeObject<Preferences>(File.ReadAllText(FilePath));
                if (loaded != null)
                {
                    return loaded;
                }
            }
            catch (JsonException e)
            {
                Debug.LogWarning("Preferences could not be read: " + e.Message);
            }
        }
        return new Preferences();
    }

    public void Save()
    {
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
    }

    /// <summary>
    /// Back to the settings of a first start, saved at once.
    /// </summary>
    public void DeleteAll()
    {
        WebPreferences = new WebPreferences();
        LangPreferences = new LangPreferences();
        DataProtectionPreferences = new DataProtectionPreferences();
        VibPreferences = new VibPreferences();
        ActiveMenuPath = new List<string>();
        Save();
    }
}

/// <summary>
/// The chosen server and the sign-in state.
/// </summary>
public class WebPreferences
{
    public string Hostname;
    public string Port;
    public string ApiId;
    public string ApiSecret;
    public string AccessToken;
    public string UserName;
    public bool FacebookOAuth;
    /// <summary>
    /// True while the user overlay asks for the fields of a server that is not in the list yet.
    /// </summary>
    public bool IsNew;

    [JsonIgnore]
    public bool HasAccessToken
    {
        get { return !string.IsNullOrEmpty(AccessToken); }
    }
}

public class LangPreferences
{
    /// <summary>
    /// The language the player chose, or null to follow the system language.
    /// </summary>
    public SmartLocalization.SmartCultureInfo SmartCultureInfo;
}

public class DataProtectionPreferences
{
    public bool AcceptedCurrentDataProtectionRegulation;
}

public class VibPreferences
{
    public bool Vibrate = true;
}
