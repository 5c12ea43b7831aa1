/*
 * Exception whose message is built with string.Format from msg and format.
 */
using System;

namespace Infrastructure
{
	public class LoggedException: Exception
	{
		public LoggedException(string msg, params object[] format) :base(string.Format(msg, format)) {}

		public static implicit operator LoggedException(string str) {
			return new LoggedException(str);
		}
	}
}
