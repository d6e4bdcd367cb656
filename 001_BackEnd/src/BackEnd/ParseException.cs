/*
 * Defines an exception type that carries only a caller-supplied message.
 */
using System;

namespace BackEnd
{
	public class ParseException : System.Exception
	{
		public ParseException(string message) : base(message) { }
	}
}
