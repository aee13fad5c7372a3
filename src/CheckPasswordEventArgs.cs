using System;
using DordeLin.Utilities;

namespace TreNotes
{
	/// <summary>
	/// Carries a stored password hash to a handler, which says whether the password it was given
	/// matches and hands back that password.
	/// </summary>
	class CheckPasswordEventArgs : EventArgs
	{
		public CheckPasswordEventArgs(bool checkPassed, byte[] password)
		{
			CheckPassed = checkPassed;
			Password = password;
		}

		public bool CheckPassed { get; set; }

		public byte[] Password { get; private set; }

		public bool IsVersion8 { get; set; }

		public EncryptedStore PasswordStore { get; set; }
	}
}
