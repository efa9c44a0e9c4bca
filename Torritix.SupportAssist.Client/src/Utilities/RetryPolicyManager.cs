/*
 * Runs a synchronous function once and, when options supply a retry condition, keeps re-running it
 * after a delay until the condition turns false or the retry limit is used up. Each retry may be
 * gated by a pre-retry handler, and its result may be reshaped by a post-retry handler before the
 * condition is checked again; only the delays are awaited.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class RetryPolicyManager
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(RetryPolicyManager));

        public static async Task<TResponse> ExecuteAsync<TResponse>(Func<TResponse> inputFunction, Action<RetryOption<TResponse>> options = null)
        {
            if (null == inputFunction)
                throw new ArgumentNullException("inputFunction", "Input Function cannot be null");

            var retryCount = 0;
            // Runs before the options are read, so the function always executes at least once, and
            // its exceptions are not caught here.
            var output = inputFunction.Invoke();

            if (null == options)
                return output;

            var retryOptions = new RetryOption<TResponse>();
            options.Invoke(retryOptions);

            if (null == retryOptions.RetryCondition)
            {
                _logger.Info("No Retry Condition specified.");
                return output;
            }

            var isRetryConditionMet = retryOptions.RetryCondition.Invoke(output, retryCount);
            _logger.Info($"IsRetryConditionMet : {isRetryConditionMet}");

            if (!isRetryConditionMet)
            {
                _logger.Info("Retry Condition not met. Returning output.");
                return output;
            }

            // With MaxRetryCount 3 the function runs at most four times in all.
            while (retryCount < retryOptions.MaxRetryCount)
            {
                await Task.Delay(retryOptions.RetryInterval);

                retryCount++;
                _logger.Info($"Retry Attempt {retryCount} of {retryOptions.MaxRetryCount}.");

                // Run pre-retry handler if available.
                if (null != retryOptions.PreRetryHandler && !retryOptions.PreRetryHandler.Invoke(output, retryCount))
                {
                    _logger.Error("Pre-Retry Handling failed.");
                    // A refused retry still uses up an attempt and keeps the previous output
                    // without rechecking the condition.
                    continue;
                }

                // Execute Retry Function Attempt
                output = inputFunction.Invoke();

                if (null != retryOptions.PostRetryHandler)
                {
                    _logger.Info("Post-Retry Handler.");
                    output = retryOptions.PostRetryHandler.Invoke(output, retryCount);
                }

                isRetryConditionMet = retryOptions.RetryCondition.Invoke(output, retryCount);
                _logger.Debug($"Is retry condition met : {isRetryConditionMet}");
                if (!isRetryConditionMet)
                    break;
            }

            // If the limit runs out while the condition still holds, the last output is returned
            // rather than an error.
            return output;
        }
    }
}
