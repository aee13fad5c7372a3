/*
 * Parameterless exception type adding no members beyond Exception.
 */
using System;

namespace TreNotes.Exceptions
{
	class AuthenticationFailedException : Exception
	{
		public AuthenticationFailedException()
		{
		}
	}
}
