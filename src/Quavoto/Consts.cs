/*
 * Holds constants shared across the app: interval values, a debug switch, the window title, a
 * timestamp format and the event names the app records.
 */
namespace Quavoto
{
    public class Consts
    {
        public const string APP_VERSION = "20201113-1";

        public const int SEND_EVENTS_TIMER = 60000;
        public const int USER_IDLE_TIME = 60000;
        public const int PRIVATE_TIME_REMINDER = 1800000;

        public const bool DEBUG_ENABLED = true;
        public const string APP_TITLE = "Quavoto APP";
        /// <summary>
        /// HH is the 24-hour clock, so 3 PM formats as 15, and the year has four digits.
        /// </summary>
        public const string APP_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// These are const, so their text is compiled into each caller, and changing one means
        /// rebuilding the code that uses it.
        /// </summary>
        public static class EVENT_NAMES
        {
            public const string LOGIN = "Login";
            public const string LOGOUT = "Logout";
            public const string RUNNING = "Running";
            public const string IDLE = "Idle";
            public const string PRIVATE_TIME_START = "Private time started";
            public const string PRIVATE_TIME_STOP = "Private time stopped";
            public const string QUIT = "Quit";
            public const string SIGN_OUT = "Sign out";
            public const string SHUT_DOWN = "Shut down";
            public const string SLEEP = "Sleep";
            public const string SLEEP_WAKE = "Sleep wake";
        }
    }
}
