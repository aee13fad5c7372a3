namespace TreNotesFileConv.Properties
{
	using System.Globalization;
	using System.Resources;

	/// <summary>
	/// Strongly typed access to the strings in Resources.resx.
	/// </summary>
	internal class Resources
	{
		private static ResourceManager resourceMan;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new ResourceManager("TreNotesFileConv.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static CultureInfo Culture { get; set; }

		internal static string AppName
		{
			get { return ResourceManager.GetString("AppName", Culture); }
		}

		internal static string NoCate
		{
			get { return ResourceManager.GetString("NoCate", Culture); }
		}

		internal static string NoTag
		{
			get { return ResourceManager.GetString("NoTag", Culture); }
		}

		internal static string NoteTree
		{
			get { return ResourceManager.GetString("NoteTree", Culture); }
		}
	}
}
