/*
 * Runs the program's background work from one ApplicationContext. It creates two stopped timers:
 * one uploads the saved events and one samples the pointer. The tray controller starts and stops
 * them through the StartLogging and StopLogging delegates handed to it. RecordEvent writes events
 * to the local store, and SendSavedEvents sends them in one batch, deleting them only after the
 * server accepted it. While a user is logged in, session-ending and power events add sign-out,
 * shut-down, sleep and wake entries. At start the web domain is checked, and the tray then shows
 * the dashboard or the sign-in window.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;

namespace Quavoto
{
    /// <summary>
    /// What the start runs: owns the tray, the logging timers and the system event hooks.
    /// </summary>
    public class ApplicationContainer : ApplicationContext
    {
        /// <summary>
        /// Its StartLogging and StopLogging delegates are wired to this container in the
        /// constructor, before any domain check can show a form.
        /// </summary>
        public readonly TrayMenuController trayMenuController = new TrayMenuController();

        /// <summary>
        /// System.Timers.Timer raises Elapsed on pool threads, which is why the event store takes a
        /// lock.
        /// </summary>
        private readonly System.Timers.Timer _sendEventsTimer;
        private readonly System.Timers.Timer _userActivityTimer;
        /// <summary>
        /// Pointer position and idle state seen at the previous tick; CheckUserActivity records an
        /// event only when the state flips.
        /// </summary>
        private Point _lastCursorPosition;
        private bool _userIdle;

        public ApplicationContainer()
        {
            // The lambda drops the timer arguments and passes no completion callback, so a tick
            // just uploads whatever is stored.
            this._sendEventsTimer = SetNewTimer((sender, e) => SendSavedEvents(null), Consts.SEND_EVENTS_TIMER, true);
            this._userActivityTimer = SetNewTimer(CheckUserActivity, Consts.USER_IDLE_TIME, true);
            this.trayMenuController.StartLogging = this.StartLogging;
            this.trayMenuController.StopLogging = this.StopLogging;

            SystemEvents.SessionEnding += this.OnSessionEnding;
            SystemEvents.PowerModeChanged += this.OnPowerModeChanged;

            // A changed domain means the stored session belongs to the old one.
            RequestUrls.GetWebDomain(this.OnWebDomainReady, () => this.trayMenuController.LogOutOption(false));
        }

        /// <summary>
        /// The timer is returned stopped; with autoReset true it keeps firing every interval after
        /// Start, with false it fires once.
        /// </summary>
        public static System.Timers.Timer SetNewTimer(ElapsedEventHandler handler, int milliseconds, bool autoReset)
        {
            var timer = new System.Timers.Timer(milliseconds) { AutoReset = autoReset };
            timer.Elapsed += handler;
            return timer;
        }

        /// <summary>
        /// Stamps the event with the current time, the program title as app name and no URL, and
        /// stores it at once; nothing is sent here.
        /// </summary>
        public static void RecordEvent(string eventName)
        {
            LogEventModel logEvent = new LogEventModel();
            logEvent.SetLogEventModel(eventName, Consts.APP_TITLE, null);
            DataBase.InsertEvents(logEvent);
        }

        /// <summary>
        /// Uploads the saved events and deletes them once the server took them. onDone runs when the
        /// request has answered or failed, or at once when nothing is saved.
        /// </summary>
        public static void SendSavedEvents(Action onDone)
        {
            JArray eventsArray = DataBase.GetSavedEvents();
            // An empty store skips the request but still calls onDone, so a caller waiting to exit
            // is not left waiting.
            if (eventsArray.Count == 0)
            {
                onDone?.Invoke();
                return;
            }

            // The token is read from the registry at send time; DeleteData empties the whole table
            // on success, while on failure the rows stay for the next tick.
            NetworkRequests.PostRequest(
              new PostRequestMessages<string, JArray, string>(RequestUrls.ADD_MULTIPLE_ACTIVITIES_URL, eventsArray, RegistryManager.GetValue("sessionToken")),
              (JObject response) => { DataBase.DeleteData(); onDone?.Invoke(); },
              (JObject response) => onDone?.Invoke());
        }

        /// <summary>
        /// Completion callback of the domain check: a stored session token goes straight to the
        /// dashboard, otherwise the sign-in window opens and the icon turns red.
        /// </summary>
        private void OnWebDomainReady()
        {
            if (!string.IsNullOrEmpty(RegistryManager.GetValue("sessionToken")))
            {
                this.trayMenuController.SwitchFormUserDashboard();
                return;
            }

            this.trayMenuController.ShowMainWindow();
            this.trayMenuController.ChangeTrayIcon("red");
        }

        private void StartLogging()
        {
            // With the idle flag reset, a pointer that stays still after start records Idle at the
            // next tick.
            this._lastCursorPosition = Cursor.Position;
            this._userIdle = false;
            this._sendEventsTimer.Start();
            this._userActivityTimer.Start();
        }

        /// <summary>
        /// With stopSending false the upload timer keeps running, so events already saved still
        /// reach the server while activity is not sampled.
        /// </summary>
        private void StopLogging(bool stopSending)
        {
            this._userActivityTimer.Stop();
            if (stopSending)
            {
                this._sendEventsTimer.Stop();
            }
        }

        /// <summary>
        /// Records Idle once when the pointer has not moved since the last tick, and Running once
        /// when it moves again after that.
        /// </summary>
        public void CheckUserActivity(object sender = null, EventArgs e = null)
        {
            Point cursorPosition = Cursor.Position;
            // Example: with the flag false and a different last position, positions A, A, A, B, B
            // give idle false, true, true, false, true, so only Idle, Running, Idle are recorded.
            bool userIdle = cursorPosition == this._lastCursorPosition;
            this._lastCursorPosition = cursorPosition;

            if (userIdle != this._userIdle)
            {
                this._userIdle = userIdle;
                RecordEvent(userIdle ? Consts.EVENT_NAMES.IDLE : Consts.EVENT_NAMES.RUNNING);
            }
        }

        private void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (this.trayMenuController.userLoggedIn)
            {
                // Logoff maps to sign-out; every other end reason maps to shut-down.
                RecordEvent(e.Reason == SessionEndReasons.Logoff ? Consts.EVENT_NAMES.SIGN_OUT : Consts.EVENT_NAMES.SHUT_DOWN);
            }
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (!this.trayMenuController.userLoggedIn)
                return;

            // Other power modes, such as status changes, record nothing.
            if (e.Mode == PowerModes.Suspend)
                RecordEvent(Consts.EVENT_NAMES.SLEEP);
            else if (e.Mode == PowerModes.Resume)
                RecordEvent(Consts.EVENT_NAMES.SLEEP_WAKE);
        }
    }
}
