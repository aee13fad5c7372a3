/*
 * Exception that only passes a caller-supplied message to its base.
 */
using System;

namespace TreNotes.Exceptions
{
	class BadFormatException : Exception
	{
		public BadFormatException(string msg)
			: base(msg)
		{
		}
	}
}
