using System.Threading.Tasks;

namespace RenraNix.Handlers.Interfaces
{
    /// <summary>
    /// Gates the app on email verification until the user's account is verified.
    /// </summary>
    public interface IAccountVerificationHandler : ITimeTrackerViewModelAware
    {
        Task CheckIfAccountIsVerifiedAsync ();
        Task SendVerificationEmail ();
        /// <summary>
        /// The state is the timer's; direct callers pass none.
        /// </summary>
        void ShowAccountVerificationModal (object state = null);
        void StartVerificationWaitingTimeTimer ();
    }
}
