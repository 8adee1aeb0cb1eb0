using System;

namespace Dortario.Utils.Logger
{
	/// <summary>
	/// The available LogLevels for logging messages
	/// </summary>
	[Flags]
	public enum LogLevel
	{
		/// <summary>
		/// Represents a very verbose debug message
		/// Expect enormous amounts of logs. 
		/// Be careful with this!
		/// </summary>
		Verbose = 0,
		/// <summary>
		/// Represents a debug message
		/// Expect large volumes of logs
		/// </summary>
		Debug = 1,
		/// <summary>
		/// Represents a general information message
		/// </summary>
		Info = 2,
		/// <summary>
		/// Represents a warning message
		/// These are usually non critical issues that could point towards incorrect usage
		/// </summary>
		Warning = 3,
		/// <summary>
		/// Represents an error message
		/// These are residual message catchalls, meaning errors that we don't
		/// know how to otherwise manage.
		/// </summary>
		Error = 4,
		/// <summary>
		/// Represents a critical message
		/// These caught errors constitute system-wide critical issues that cause
		/// issues beyond the scope of what is going on.
		/// </summary>
		Critical = 5
	}
}
