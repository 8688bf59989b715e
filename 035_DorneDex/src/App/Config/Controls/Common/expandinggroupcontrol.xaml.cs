/*
 * Implements a collapsible group header whose text and expanded state are dependency properties
 * copied straight onto named child elements. The property-change callbacks push ContentText into
 * the text block and swap the up and down icons for IsExpanded. Clicking the link or the icon
 * flips IsExpanded through the static accessors and then refreshes the icons directly. IsExpanded
 * binds two-way by default, so a toggle made inside the control flows back to any bound source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorneDex.App.Config.Controls.Common
{
    public partial class ExpandingGroupControl : UserControl
    {
        /// <summary>
        /// Every change, including one to null, is copied into ContentTextBlock, and the control
        /// keeps no other copy of the text.
        /// </summary>
        public static readonly DependencyProperty ContentTextProperty = DependencyProperty.Register(
            "ContentText",
            typeof(string),
            typeof(ExpandingGroupControl),
            new UIPropertyMetadata
            {
                PropertyChangedCallback = (s, e) =>
                {
                    // sync with the actual UI visual content
                    if (s is ExpandingGroupControl control)
                    {
                        control.ContentTextBlock.Text = e.NewValue as string;
                    }
                }
            });

        /// <summary>
        /// Defaults to false, and the callback ignores any value that is not a bool and any sender
        /// that is not this control type.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded",
            typeof(bool),
            typeof(ExpandingGroupControl),
            new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                DefaultValue = false,
                PropertyChangedCallback = (s, e) =>
                {
                    // sync with the actual UI visual content
                    if (e.NewValue is bool isExpanded)
                    {
                        if (s is ExpandingGroupControl control)
                        {
                            UpdateIsExpanded(control, isExpanded);
                        }
                    }
                }
            });

        public static void SetContentText(
            DependencyObject obj,
            string value)
        {
            obj.SetValue(ContentTextProperty, value);
        }

        public static string GetContentText(DependencyObject obj)
        {
            return (string)obj.GetValue(ContentTextProperty);
        }

        public static void SetIsExpanded(DependencyObject obj, bool value)
        {
            obj.SetValue(IsExpandedProperty, value);
        }

        public static bool GetIsExpanded(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsExpandedProperty);
        }

        /// <summary>
        /// Only one icon is ever visible: expanded shows the up icon and collapsed shows the down
        /// icon.
        /// </summary>
        private static void UpdateIsExpanded(ExpandingGroupControl control, bool isExpanded)
        {
            control.MenuDownIcon.Visibility = isExpanded ? Visibility.Collapsed : Visibility.Visible;
            control.MenuUpIcon.Visibility = isExpanded ? Visibility.Visible : Visibility.Collapsed;
        }

        public ExpandingGroupControl()
            : base()
        {
            this.InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            this.ChangeExpanding();
        }

        private void MenuIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ChangeExpanding();
        }

        /// <summary>
        /// Reads the current value and inverts it, so false becomes true and true becomes false.
        /// Calling UpdateIsExpanded again after the callback does no harm, because it only sets
        /// visibilities.
        /// </summary>
        private void ChangeExpanding()
        {
            var isExpanded = !GetIsExpanded(this);
            SetIsExpanded(this, isExpanded);

            // if binding is not set: manually swap visual state
            UpdateIsExpanded(this, isExpanded);
        }
    }
}
