// Stand-in for the platform SDK's logger (Sense.Client.SDK.Logger): writes each line to the console.
using System;

namespace Sense.Client.SDK
{
    public static class Logger
    {
        public static void LogInfo(string message, Exception ex = null) => Write("INFO", message, ex);
        public static void LogError(string message, Exception ex = null) => Write("ERROR", message, ex);
        public static void LogDebug(string message, Exception ex = null) => Write("DEBUG", message, ex);

        static void Write(string level, string message, Exception ex)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + message + (ex == null ? "" : " " + ex));
        }
    }
}
