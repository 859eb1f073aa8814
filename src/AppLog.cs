/*
 * Static logging front end: Debug, Error and the one-argument Info write message.ToString() both
 * to the console through LogHelper and to the SDK logger, while the remaining overloads write to
 * one sink or none. A null message throws on ToString.
 */
using System;

namespace Sense.Algorithm.Silicon
{
    public class AppLog
    {
        private static readonly AppLog instance = new AppLog();
        public static AppLog Instance => instance;
        private AppLog() { }

        public static void SetConfig(int index)
        {
        }

        public static void Debug(Object message)
        {
            Silicon.LogHelper.WriteLogs("Debug ; ", message.ToString());
            Sense.Client.SDK.Logger.LogDebug(message.ToString());
        }



        /// <summary>
        /// Writes nothing, like SetConfig and both Warn overloads.
        /// </summary>
        public static void Debug(Object message, Exception exception)
        {
        }

        public static void Error(Object message)
        {
            Silicon.LogHelper.WriteLogs("Error ; ", message.ToString());
            Sense.Client.SDK.Logger.LogError(message.ToString());
        }

        /// <summary>
        /// Only the message text reaches the two sinks; the exception is not included in either
        /// line.
        /// </summary>
        public static void Error(Object message, Exception exception)
        {
            Silicon.LogHelper.WriteLogs("Error ; ", message.ToString());
            Sense.Client.SDK.Logger.LogError(message.ToString());
        }

        public static void Info(Object message)
        {
           
            Silicon.LogHelper.WriteLogs("Info ; ", message.ToString());
            Sense.Client.SDK.Logger.LogInfo(message.ToString());
        }

        /// <summary>
        /// Goes to the SDK logger only, not to the console.
        /// </summary>
        public static void Info(Object message, Exception exception)
        {
            Sense.Client.SDK.Logger.LogInfo(message.ToString());
        }

        public static void Warn(Object message)
        {
        }

        public static void Warn(Object message, Exception exception)
        {
        }
    }
}
