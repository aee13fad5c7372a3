// Stand-in for the maker's rich text control, which is not to be had: a WinForms RichTextBox
// with the members that this program calls.
using System.Drawing;
using System.Windows.Forms;

namespace Fann.Windows.RichTextControl
{
	class RichTextCtrl : RichTextBox
	{
		public void SetDefaultFont(Font font)
		{
			Font = font;
		}

		/// <summary>
		/// A null Rtf is taken as empty, as the control does on Windows.
		/// </summary>
		public new string Rtf
		{
			get { return base.Rtf; }
			set
			{
				if (value == null)
					Clear();
				else
					base.Rtf = value;
			}
		}
	}
}
