using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Common
{
	/// <summary>
	/// A text edited in place (a job's name in its header): read-only until clicked, then edited;
	/// Enter accepts the edit (the bound text is updated), Escape or <see cref="State"/> set to
	/// <see cref="TextEditBlockState.Cancelled"/> puts the text back as it was.
	/// </summary>
	public class TextEditBlock : TextBox
	{
		public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
			nameof(State), typeof(TextEditBlockState), typeof(TextEditBlock),
			new FrameworkPropertyMetadata(TextEditBlockState.Viewing, OnStateChanged));

		private string _original;

		public TextEditBlock()
		{
			IsReadOnly = true;
		}

		public TextEditBlockState State
		{
			get { return (TextEditBlockState)GetValue(StateProperty); }
			set { SetValue(StateProperty, value); }
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (State != TextEditBlockState.Editing)
			{
				SetCurrentValue(StateProperty, TextEditBlockState.Editing);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (State == TextEditBlockState.Editing && (e.Key == Key.Enter || e.Key == Key.Escape))
			{
				SetCurrentValue(StateProperty, e.Key == Key.Enter ? TextEditBlockState.Accepted : TextEditBlockState.Cancelled);
				e.Handled = true;
				return;
			}
			base.OnKeyDown(e);
		}

		private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var block = (TextEditBlock)d;
			switch ((TextEditBlockState)e.NewValue)
			{
				case TextEditBlockState.Editing:
					block._original = block.Text;
					block.IsReadOnly = false;
					block.SelectAll();
					break;
				case TextEditBlockState.Accepted:
					block.IsReadOnly = true;
					BindingOperations.GetBindingExpression(block, TextProperty)?.UpdateSource();
					break;
				case TextEditBlockState.Cancelled:
					block.IsReadOnly = true;
					if (block._original != null)
					{
						block.Text = block._original;
					}
					break;
				default:
					block.IsReadOnly = true;
					break;
			}
		}
	}
}
