using System.Text;

namespace Garlelio.Shared.Model
{
    /// <summary>
    /// How an attempt to stop the timer turned out. Success means no flag is set and there is no
    /// exception.
    /// </summary>
    public class StopTimerResult
    {
        /// <summary>
        /// Shared and mutable. A caller that sets a flag on it changes the result for every user of
        /// it.
        /// </summary>
        public static StopTimerResult SuccessResult = new StopTimerResult();

        /// <summary>
        /// Indicates whether fields that are required in the workspace are missing upon attempting to stop the timer, resulting in the server sending a 500 status code and a related error message.
        /// </summary>
        public bool HasMissingRequiredFields { get; set; }

        /// <summary>
        /// Indicates whether the TICB option is enabled and idle time is detected upon attempting to stop the timer, resulting in the server sending idle time information through a web socket.
        /// </summary>
        public bool IdleTimeExists { get; set; }

        /// <summary>
        /// Contains details about a general error that may have occurred.
        /// </summary>
        public System.Exception Exception { get; set; }

        /// <summary>
        /// Indicates whether this action is called upon after the timer has already been stopped, resulting in the server sending a 404 status code.
        /// </summary>
        public bool TimerAlreadyStopped { get; set; }

        /// <summary>
        /// Indicates whether the app is trying to perform this action after Track Timer has been disabled (server sends a 403 status code), due to not being a PRO user.
        /// </summary>
        public bool AppIsDisabled { get; set; }

        /// <summary>
        /// Indicates whether attempting to stop the timer results in an already opened modal popup for the entry, resulting in the client not trying to stop rect the entry.
        /// </summary>
        public bool DetailsAlreadyOpenedForEntry { get; set; }

        /// <summary>
        /// Indicates whether the idle detection modal is already open while this call has been made.
        /// </summary>
        public bool IdleModalAlreadyOpened { get; set; }

        /// <summary>
        /// Indicates whether there were no issues when trying to stop the timer.
        /// </summary>
        public bool IsSuccess => !HasMissingRequiredFields &&
                                 !TimerAlreadyStopped &&
                                 !IdleTimeExists &&
                                 !AppIsDisabled &&
                                 !DetailsAlreadyOpenedForEntry &&
                                 !IdleModalAlreadyOpened &&
                                 Exception == null;

        /// <summary>
        /// Lists each flag that is set, ending with a comma. An HttpWrapperException adds no text,
        /// and any other exception adds its message.
        /// </summary>
        public override string ToString()
        {
            if (IsSuccess)
                return "StopTimerResult succeeded";

            var stringBuilder = new StringBuilder();

            if (HasMissingRequiredFields)
                stringBuilder.Append("HasMissingRequiredFields,");

            if (IdleTimeExists)
                stringBuilder.Append("IdleTimeExists,");

            if (TimerAlreadyStopped)
                stringBuilder.Append("TimerAlreadyStopped,");

            if (AppIsDisabled)
                stringBuilder.Append("AppIsDisabled,");

            if (DetailsAlreadyOpenedForEntry)
                stringBuilder.Append("DetailsAlreadyOpenedForEntry,");

            if (IdleModalAlreadyOpened)
                stringBuilder.Append("IdleModalAlreadyOpened,");

            if (Exception != null)
                stringBuilder.Append(Exception is Garlelio.Shared.Exceptions.HttpWrapperException ? string.Empty : Exception.Message);

            return stringBuilder.ToString();
        }
    }
}
