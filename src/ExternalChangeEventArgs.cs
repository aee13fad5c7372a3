using System;

namespace TreNotes
{
	/// <summary>
	/// Carries the action chosen when a file was changed outside this program.
	/// </summary>
	class ExternalChangeEventArgs : EventArgs
	{
		public ExternalChangeEventArgs(FileChangeActions action, string newFilename)
		{
			Action = action;
			NewFilename = newFilename;
		}

		public FileChangeActions Action { get; set; }

		public string NewFilename { get; set; }
	}
}
