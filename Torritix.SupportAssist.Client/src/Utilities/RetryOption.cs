using System;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Options of a <see cref="RetryPolicyManager"/> run.
    /// </summary>
    /// <typeparam name="T">Type of the output of the retried function</typeparam>
    public class RetryOption<T>
    {
        /// <summary>
        /// Retry while this holds for the output and the retry count.
        /// </summary>
        public Func<T, int, bool> RetryCondition { get; set; }

        /// <summary>
        /// The number of retries after the first call.
        /// </summary>
        public int MaxRetryCount { get; set; }

        /// <summary>
        /// The wait before each retry.
        /// </summary>
        public TimeSpan RetryInterval { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Runs before each retry; a false skips that attempt.
        /// </summary>
        public Func<T, int, bool> PreRetryHandler { get; set; }

        /// <summary>
        /// Runs after each retry and gives the output that is kept.
        /// </summary>
        public Func<T, int, T> PostRetryHandler { get; set; }

        /// <summary>
        /// Sets the retry condition.
        /// </summary>
        /// <param name="condition">The retry condition</param>
        /// <returns>This option</returns>
        public RetryOption<T> RetryWhen(Func<T, int, bool> condition)
        {
            RetryCondition = condition;
            return this;
        }

        /// <summary>
        /// Sets the number of retries.
        /// </summary>
        /// <param name="count">The number of retries</param>
        /// <returns>This option</returns>
        public RetryOption<T> RetryAttempts(int count)
        {
            MaxRetryCount = count;
            return this;
        }
    }
}
