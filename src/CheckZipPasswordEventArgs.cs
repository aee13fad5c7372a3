using System;
using DordeLin.Utilities;

namespace TreNotes
{
	/// <summary>
	/// Raised for a file whose zip password was not accepted; a handler says whether the password
	/// it was given opens the zip and hands back that password.
	/// </summary>
	class CheckZipPasswordEventArgs : EventArgs
	{
		public CheckZipPasswordEventArgs(bool checkPassed, DataFile9 file)
		{
			CheckPassed = checkPassed;
			File = file;
		}

		public bool CheckPassed { get; set; }

		public EncryptedStore Password { get; set; }

		public DataFile9 File { get; private set; }
	}
}
