// Stand-in for the Facebook SDK (a sign-in service): it initializes, but no one is ever signed in.
namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public interface ILoginResult
    {
        string Error { get; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return false; } }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogOut() { }
    }
}
