/*
 * Writes timestamped log lines to the console; AppLog routes its Debug, Error and Info text
 * through WriteLogs.
 */
using System;

namespace Sense.Algorithm.Silicon
{
    public class LogHelper
    {
        private static readonly LogHelper instance = new LogHelper();
        public static LogHelper Instance => instance;

        /// <summary>
        /// 输出日志方法
        /// </summary>
        /// <param name="type"></param>
        /// <param name="content"></param>
        public static void WriteLogs(string type, string content)
        {
            // The line is the local time to milliseconds, then " : " and content; type is not part
            // of it.
            string log = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + content;
            System.Console.WriteLine(log);
           

        }
    }
}
