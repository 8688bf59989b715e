using System.ComponentModel;
using System.Windows;

namespace DorneDex.Agent.Config.Model
{
	/// <summary>
	/// Tells whether the code runs inside the XAML designer (then no service is asked).
	/// </summary>
	public static class DesignTools
	{
		private static bool? _isInDesign;

		public static bool IsInDesign
		{
			get
			{
				if (!_isInDesign.HasValue)
					_isInDesign = (bool)DesignerProperties.IsInDesignModeProperty
						.GetMetadata(typeof(DependencyObject)).DefaultValue;
				return _isInDesign.Value;
			}
		}
	}
}
