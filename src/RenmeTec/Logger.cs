/*
 * Logs under a bracketed prefix. Debug and Info discard their messages, while Warning and Error
 * write to the Unity console. Error also keeps the prefixed message in LastError, although the
 * console gets it without the prefix. Exception stores the error, then appends the exception type
 * and stack trace.
 */
using System;

namespace RenmeTec {
	public class Logger {
		private readonly string _prefix;

		public Logger( string prefix ) {
			_prefix = "[" + prefix + "] ";
		}

		public string LastError { get; private set; }

		public void Debug( string message ) {
		}

		public void Info( string message, string textColor = "cyan" ) {
		}

		public void Warning( string message ) {
			UnityEngine.Debug.LogWarning( message );
		}

		public void Error( string message ) {
			LastError = _prefix + message;
			UnityEngine.Debug.LogError( message );
		}

		public void Exception( Exception e ) {
			Error( e.Message );
			UnityEngine.Debug.LogException( e );
			LastError = LastError + "\n" + e.GetType() + "\n" + e.StackTrace;
		}
	}
}
