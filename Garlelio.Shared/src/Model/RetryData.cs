namespace Garlelio.Shared.Model
{
    /// <summary>
    /// How many times to retry a request and the delay between tries.
    /// </summary>
    public class RetryData
    {
        public RetryData(int retryCount, int retryDelayMiliseconds)
        {
            RetryCount = retryCount;
            RetryDelayMiliseconds = retryDelayMiliseconds;
        }

        public int RetryCount { get; private set; }
        public int RetryDelayMiliseconds { get; private set; }

        /// <summary>
        /// Null, zero and negative counts all mean that no retry is made.
        /// </summary>
        public static bool IsNoRetry(RetryData retryData) => retryData == null || retryData.RetryCount <= 0;

        /// <summary>
        /// Use this object if you don't want to retry the request.
        /// </summary>
        public static readonly RetryData NoRetry = new RetryData(0, 0);
    }
}
