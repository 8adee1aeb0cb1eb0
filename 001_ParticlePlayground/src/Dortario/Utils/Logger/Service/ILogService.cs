namespace Dortario.Utils.Logger.Service
{
	/// <summary>
	/// The LogService interface
	/// </summary>
	public interface ILogService
	{
		/// <summary>
		/// Log the specified message, of the specified LogLevel, with optional dictionary of details
		/// Logging more than string messages can also be done by simply appending multiple entries to
		/// the details dictionary.
		/// </summary>
		/// <param name="level">The log level that should be checked against the logging filter</param>
		/// <param name="message">The message that should be logged to the log service</param>
		/// <param name="data">Optional parameter, usually a dictionary of details that should be attached to the log entry</param>
		void AddLog(LogLevel level, object message, object data = null);
	}
}
