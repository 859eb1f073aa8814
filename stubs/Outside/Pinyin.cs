// Stand-ins for the pinyin libraries (NPinyin, Microsoft.International.Converters.PinYinConverter): no package
// is served and a full character table would outgrow their one caller, so a character comes back as itself.
using System.Collections.ObjectModel;

namespace NPinyin
{
    public static class Pinyin
    {
        public static string GetPinyin(char ch) => ch.ToString();
    }
}

namespace Microsoft.International.Converters.PinYinConverter
{
    public class ChineseChar
    {
        readonly char ch;
        public ChineseChar(char ch) { this.ch = ch; }
        /// <summary>No character has a reading here.</summary>
        public static bool IsValidChar(char ch) => false;
        public ReadOnlyCollection<string> Pinyins => new ReadOnlyCollection<string>(new[] { ch.ToString() });
    }
}
