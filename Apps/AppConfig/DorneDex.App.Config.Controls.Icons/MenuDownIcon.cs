using System.Windows.Controls;

namespace DorneDex.App.Config.Controls.Icons
{
	/// <summary>
	/// Placeholder of the MenuDown icon (the art is not here): takes its place, draws nothing.
	/// </summary>
	public class MenuDownIcon : Control
	{
	}
}
