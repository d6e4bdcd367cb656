/*
 * Exception subclass with a message and an optional inner exception.
 */
using System;

namespace MissionEditor
{
	public class UserError: Exception
	{
		public UserError(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public UserError(string message)
			: base(message)
		{
		}
	}
}
