namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Contract of the logger.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// To log an information.
        /// </summary>
        /// <param name="message">The Message For The Log.</param>
        void Info(object message);

        /// <summary>
        /// To log debug messages.
        /// </summary>
        /// <param name="message">The Message For The Log.</param>
        void Debug(object message);

        /// <summary>
        /// To log warnings.
        /// </summary>
        /// <param name="message">The Message For The Log.</param>
        void Warn(object message);

        /// <summary>
        /// To log errors.
        /// </summary>
        /// <param name="message">The Message for the Error.</param>
        void Error(object message);

        /// <summary>
        /// To log Fatal Errors.
        /// </summary>
        /// <param name="message">The Message for the Error.</param>
        void Fatal(object message);
    }
}
