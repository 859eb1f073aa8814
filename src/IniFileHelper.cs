/*
 * Reads and writes values in one INI file through the Win32 profile functions in kernel32, which
 * exist only on Windows. The path defaults to config/config.ini. The typed readers go through
 * GetIniString, drop inline comments after '#', and fall back to the caller's default when the
 * text does not parse. GetIntArray reads lists written in the "(x,y)" style.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Sense.Algorithm.Silicon
{
    public class IniFileHelper
    {
        private string strIniFilePath;

        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern long GetPrivateProfileString(string section, string key, string strDefault, System.Text.StringBuilder retVal, int size, string filePath);

        //Get Int
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileInt(string section, string key, int nDefault, string filePath);

        public IniFileHelper()
        {
            strIniFilePath = "config/config.ini";
        }

        public IniFileHelper(string strIniFilePath)
        {
            // A null path leaves the field null instead of taking config/config.ini.
            if (strIniFilePath != null)
            {
                this.strIniFilePath = strIniFilePath;
            }
        }

        public bool GetIniString(string section, string key, string strDefault, System.Text.StringBuilder retVal, int size)
        {

            // A missing key copies strDefault, so this also returns true for a missing key
            // whenever strDefault is not empty. Values are cut to size minus one characters.
            long L = GetPrivateProfileString(section, key, strDefault, retVal, size, strIniFilePath);
            return (L >= 1);
        }

        /// <summary>
        /// Text after '#' is dropped so a value may carry an inline comment. A missing, empty or
        /// unparsable value gives the passed value.
        /// </summary>
        public bool GetBool(string section, string key, bool value)
        {
            bool bValue = value;
            System.Text.StringBuilder temp = new System.Text.StringBuilder(100);
            // With "(0,0)" as the default, a missing key comes back as text that does not parse as
            // a bool, which then yields the passed value. At most 24 characters are read.
            bool L = GetIniString(section, key, "(0,0)", temp, 25);
            if (L == true)
            {
                string strValue = temp.ToString();
                string[] strarys = strValue.Split('#');
                if (!bool.TryParse(strarys[0], out bValue)) bValue = value;
            }
            return bValue;
        }

        /// <summary>
        /// Same rules as GetBool: "1.5#gain" gives 1.5, and a missing, empty or unparsable value
        /// gives the passed default.
        /// </summary>
        public double GetDouble(string section, string key, double value)
        {
            double feedback = value;
            System.Text.StringBuilder temp = new System.Text.StringBuilder(100);
            bool L = GetIniString(section, key, "(0,0)", temp, 25);
            if (L == true)
            {
                string strValue = temp.ToString();
                string[] strarys = strValue.Split('#');
                // Parsing uses the current culture, so the decimal separator follows the machine's
                // settings.
                if (!double.TryParse(strarys[0], out feedback)) feedback = value;
            }
            return feedback;
        }

        /// <summary>
        /// 把ini文件当中的类似(x,y)的坐标值解析
        /// </summary>
        public bool GetIntArray(string section, string key, out int[] IntArray)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(25);
            IntArray = null;
            string strValue;
            int ibegin;
            int iend;
            string szBuffer;
            string[] szSubArray;
            // A missing key reads as "(0,0)", giving [0,0] and false. "(12,34)" gives [12,34] and
            // true; "(0,5)" gives [0,5] and false.
            var L = GetIniString(section, key, "(0,0)", temp, 25);
            if (L == true)
            {
                strValue = temp.ToString();
                strValue = temp.ToString();
                ibegin = strValue.IndexOf('(');
                iend = strValue.IndexOf(')');
                szBuffer = "";
                // Text without both parentheses leaves IntArray null and returns false. "()" gives
                // [0] and false.
                if ((ibegin != -1) && (iend != -1))
                {
                    szBuffer = strValue.Substring(ibegin + 1, iend - ibegin - 1);
                    szSubArray = szBuffer.Split(',');
                    if (szSubArray.Length > 0)
                    {
                        IntArray = new int[szSubArray.Length];
                        for (int i = 0; i < szSubArray.Length; i++)
                        {
                            // Spaces around a number are accepted: "( 3 , 4 )" gives [3,4].
                            Int32.TryParse(szSubArray[i], out IntArray[i]);
                            // A zero element, or one that fails to parse (read as 0), makes the call
                            // return false, but the array is still filled.
                            if (IntArray[i] == 0)
                            {
                                L = false;
                            }
                        }
                    }
                    else
                    {
                        L = false;
                    }
                }
                else
                {
                    L = false;
                }
            }
            return L;
        }

        public int GetIniInt(string section, string key, int nDefault)
        {
            // Win32 returns nDefault when the key is missing.
            return GetPrivateProfileInt(section, key, nDefault, strIniFilePath);
        }


        public bool WriteIniString(string section, string key, string val)
        {
            long L = WritePrivateProfileString(section, key, val, strIniFilePath);
            // Win32 returns nonzero on success.
            return (L != 0);
        }
        public bool WriteIniInt(string section, string key, int val)
        {
            // The value is stored as text and can be read back with GetIniInt or GetIniString.
            return WriteIniString(section, key, val.ToString());
        }
    }
}
