using System;

namespace Quavoto
{
    /// <summary>
    /// One event as it is stored and uploaded; the field names are those of the web API.
    /// </summary>
    public class LogEventModel
    {
        public string event_name;
        public string app_name;
        public string url;
        public string event_time;

        public void SetLogEventModel(string eventName, string appName, string url)
        {
            this.event_name = eventName;
            this.app_name = appName;
            this.url = url;
            this.event_time = DateTime.Now.ToString(Consts.APP_TIME_FORMAT);
        }
    }
}
