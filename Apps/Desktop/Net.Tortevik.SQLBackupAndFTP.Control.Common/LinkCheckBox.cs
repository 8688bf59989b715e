using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Common
{
	/// <summary>
	/// A check box drawn as a link ("Show password", "More settings"): its text only, underlined,
	/// with a hand cursor; a click toggles it as any check box.
	/// </summary>
	public class LinkCheckBox : CheckBox
	{
		public LinkCheckBox()
		{
			Cursor = Cursors.Hand;
			var text = new FrameworkElementFactory(typeof(TextBlock));
			text.SetValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
			text.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Content)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
			Template = new ControlTemplate(typeof(LinkCheckBox)) { VisualTree = text };
		}
	}
}
