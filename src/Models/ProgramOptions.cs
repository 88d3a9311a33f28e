/*
 * Option and event holders for the launcher and for sign-in. LauncherOptions and TFAParams create
 * their nested objects in their constructors, so TFAParams and AuthParams are never null after
 * construction. ASyncEvents reports a finished operation by filling its single EventParams and
 * raising EventStatus.
 */
using System;
using System.Collections.Generic;

namespace Launcher.Models
{
    public class LauncherOptions
    {
        public LauncherOptions()
        {
            TFAParams = new TFAParams();
        }
        public bool IsRun { get; set; }
        public string Message { get; set; }
        public bool NoStartCheckingClient { get; set; }
        /// <summary>
        /// A nullable bool, so null is a third state apart from true and false.
        /// </summary>
        public bool? AfterRun { get; set; }
        public bool SetPositionWindow { get; set; }

        public TFAParams TFAParams { get; set; }
    }

    public class TFAParams
    {
        public TFAParams()
        {
            AuthParams = new Dictionary<string, string>();
        }
        public string Login { get; set; }
        public string Message { get; set; }
        public int Timer { get; set; }
        public Dictionary<string, string> AuthParams { get; set; }
        public string IpAddress { get; set; }
        public string Password { get; set; }
        public string Type { get; set; }
        public bool OtherPC { get; set; }
    }

    public class EventParams
    {
        public string Message { get; set; }
        public bool Result { get; set; }
        public string Token { get; set; }
        public string Login { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Every SetParams call overwrites the same EventParams instance and passes that instance to
    /// handlers. A handler that keeps the reference sees it change on the next call.
    /// </summary>
    public class ASyncEvents
    {
        public event EventHandler<EventArgs<EventParams>> EventStatus;

        public EventParams EventParams = new EventParams();
        public bool SaveToken = false;

        protected virtual void OnEventFinished()
        {
            // With no subscribers the null-conditional call does nothing, and the parameters are
            // still stored.
            EventStatus?.Invoke(this, new EventArgs<EventParams>(EventParams));
        }

        /// <summary>
        /// The optional arguments default to "", so a call such as SetParams(false, "error") clears
        /// any earlier token, type and login.
        /// </summary>
        public void SetParams(bool result, string message = "", string tokenGame = "", string t = "", string l = "")
        {
            EventParams.Result = result;
            EventParams.Message = message;
            EventParams.Token = tokenGame;
            EventParams.Type = t;
            EventParams.Login = l;

            OnEventFinished();
        }
    }
}
