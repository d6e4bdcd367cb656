/*
 * Event data holding one message string, stored via the overridable SetText even during
 * construction.
 */
using System;

namespace Events
{
	internal class TextEventArgs : EventArgs
	{
		private string _message;

		public TextEventArgs(string message)
		{
			SetText(message);
		}

		public virtual string GetText()
		{
			return _message;
		}

		public virtual void SetText(string value)
		{
			_message = value;
		}
	}
}
