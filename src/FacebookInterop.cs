using Facebook.Unity;

/// <summary>
/// The game's access to the Facebook sign-in.
/// </summary>
public class FacebookInterop
{
    private static FacebookInterop instance;

    public static FacebookInterop Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new FacebookInterop();
            }
            return instance;
        }
    }

    public void FBLogout()
    {
        FB.LogOut();
    }
}
