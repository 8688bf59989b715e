/*
 * Attached properties that let a ContentControl show content chosen from a Value through a
 * MultiObjectConverter, pass a separate DataContext into that content, and play a storyboard
 * whenever Content changes. The Value and Converter callbacks both convert the current value, skip
 * replacing Content when the current view already has the right type, and then push the attached
 * DataContext into a FrameworkElement result. The DataContext callback updates only the content
 * already shown. The animation callback keeps exactly one Content change listener per control
 * while a storyboard is set.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DorneDex.App.Config.Converters;

namespace DorneDex.App.Config.Controls.Extensions
{
    public static class ContentControlExtensions
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.RegisterAttached("Value", typeof(object), typeof(ContentControlExtensions),
                new UIPropertyMetadata(null, (d, e) =>
                {
                    if (!(d is ContentControl contentControl)) return;
                    object value = e.NewValue;
                    MultiObjectConverter converter = GetConverter(contentControl);
                    bool changeRequired;
                    if (converter == null)
                    {
                        changeRequired = true;
                    }
                    else
                    {
                        // The item matched by Equals decides whether the current view can stay: if
                        // its Type matches the runtime type of the shown content, nothing is
                        // rebuilt. For example, two values mapped to the same view type switch
                        // without replacing Content.
                        MultiObjectConverterItem converterItem =
                            converter.Items.FirstOrDefault(x => Equals(x.Value, value));
                        // A value with no matching item always counts as a change, so the
                        // converter still decides what to show for it.
                        changeRequired =
                            converterItem == null || converterItem.Type != contentControl.Content?.GetType();
                        if (changeRequired)
                        {
                            value = converter.Convert(value, null, null, CultureInfo.CurrentUICulture);
                        }
                    }

                    if (!changeRequired) return;
                    contentControl.Content = value;
                    // New content does not get the attached DataContext on its own, so it is
                    // copied here. An unset or null attached DataContext leaves the content's
                    // inherited one in place.
                    if (value is FrameworkElement content)
                    {
                        object dataContext = GetDataContext(contentControl);
                        if (dataContext != null && dataContext != DependencyProperty.UnsetValue)
                        {
                            content.DataContext = dataContext;
                        }
                    }

                    // Queued at ApplicationIdle so commands re-check CanExecute after the new
                    // content has loaded and bound, not before.
                    contentControl.Dispatcher.InvokeAsync(() => CommandManager.InvalidateRequerySuggested(), DispatcherPriority.ApplicationIdle);
                }));

        public static readonly DependencyProperty ConverterProperty = DependencyProperty.RegisterAttached("Converter",
            typeof(MultiObjectConverter), typeof(ContentControlExtensions), new UIPropertyMetadata(null, (d, e) =>
            {
                if (!(d is ContentControl contentControl)) return;
                MultiObjectConverter converter = e.NewValue as MultiObjectConverter;
                // Calls this class's static GetValue, which reads the attached Value, not
                // DependencyObject.GetValue.
                object value = GetValue(d);
                // With no converter, the raw Value becomes the content.
                if (converter != null)
                {
                    value = converter.Convert(value, null, null, CultureInfo.CurrentUICulture);
                }

                // The comparison is by runtime type only, so a converted result of the same type
                // as the shown content is dropped. If both are null, both sides are null and
                // nothing changes.
                if (contentControl.Content?.GetType() == value?.GetType()) return;
                contentControl.Content = value;
                if (value is FrameworkElement content)
                {
                    object dataContext = GetDataContext(contentControl);
                    if (dataContext != null && dataContext != DependencyProperty.UnsetValue)
                    {
                        content.DataContext = dataContext;
                    }
                }
            }));

        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.RegisterAttached("DataContext", typeof(object), typeof(ContentControlExtensions),
                new UIPropertyMetadata(null, (d, e) =>
                {
                    if (!(d is ContentControl contentControl)) return;
                    // Only the content already shown is updated here; content created later gets
                    // the value in the Value or Converter callback.
                    if (contentControl.Content is FrameworkElement frameworkElement)
                    {
                        frameworkElement.DataContext = e.NewValue;
                    }
                }));

        public static readonly DependencyProperty ContentChangedAnimationProperty = DependencyProperty.RegisterAttached(
            "ContentChangedAnimation", typeof(Storyboard), typeof(ContentControlExtensions),
            new PropertyMetadata(null, ContentChangedAnimationPropertyChangedCallback));

        public static void SetValue(DependencyObject element, object value)
        {
            element.SetValue(ValueProperty, value);
        }

        public static object GetValue(DependencyObject element)
        {
            return element.GetValue(ValueProperty);
        }

        public static void SetConverter(DependencyObject element, MultiObjectConverter value)
        {
            element.SetValue(ConverterProperty, value);
        }

        public static MultiObjectConverter GetConverter(DependencyObject element)
        {
            return (MultiObjectConverter) element.GetValue(ConverterProperty);
        }

        public static void SetDataContext(DependencyObject element, object dataContext)
        {
            element.SetValue(DataContextProperty, dataContext);
        }

        public static object GetDataContext(DependencyObject element)
        {
            return element.GetValue(DataContextProperty);
        }

        public static void SetContentChangedAnimation(DependencyObject element, Storyboard value)
        {
            element.SetValue(ContentChangedAnimationProperty, value);
        }

        public static Storyboard GetContentChangedAnimation(DependencyObject element)
        {
            return (Storyboard) element.GetValue(ContentChangedAnimationProperty);
        }

        private static void ContentChangedAnimationPropertyChangedCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ContentControl contentControl;
            // Unlike the other callbacks, which ignore other element types, this one throws.
            if ((dependencyObject is ContentControl) == false)
            {
                throw new Exception("Can only be applied to a ContentControl.");
            }

            contentControl = (ContentControl) dependencyObject;
            DependencyPropertyDescriptor dependencyPropertyDescriptor =
                DependencyPropertyDescriptor.FromProperty(ContentControl.ContentProperty, typeof(ContentControl));

            // Removing first keeps a single registration when one storyboard replaces another.
            // With a null storyboard the handler stays removed.
            dependencyPropertyDescriptor.RemoveValueChanged(contentControl, ContentChangedHandler);

            if (dependencyPropertyChangedEventArgs.NewValue != null)
            {
                dependencyPropertyDescriptor.AddValueChanged(contentControl, ContentChangedHandler);
            }
        }

        private static void ContentChangedHandler(object sender, EventArgs eventArgs)
        {
            // The sender is the ContentControl that was registered in the animation callback, so
            // the cast holds, and that control is the storyboard's target.
            FrameworkElement frameworkElement = (FrameworkElement) sender;
            // This handler is attached only while a storyboard is assigned; clearing it to null
            // removes the handler, so Begin is never called on null.
            GetContentChangedAnimation(frameworkElement).Begin(frameworkElement);
        }
    }
}
