// Stand-in for the SmartLocalization plug-in: a small working replacement with the members the game calls.
namespace SmartLocalization
{
    /// <summary>A language the game can show: its code and its names.</summary>
    public class SmartCultureInfo
    {
        public string languageCode;
        public string englishName;
        public string nativeName;
        public bool isRightToLeft;

        public SmartCultureInfo()
        {
        }

        public SmartCultureInfo(string languageCode, string englishName, string nativeName, bool isRightToLeft)
        {
            this.languageCode = languageCode;
            this.englishName = englishName;
            this.nativeName = nativeName;
            this.isRightToLeft = isRightToLeft;
        }

        public override string ToString() { return languageCode + " (" + nativeName + ")"; }
    }
}
