/*
 * Shows a dialog while a test runs and closes it when the TestArgsModel reports a result. The
 * window subscribes to the model's PropertyChanged, and a non-null IsSucces becomes the
 * DialogResult. The Cancel button and closing the window early only set IsCancelled on the model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Resources;

namespace Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm
{
    /// <summary>
    /// Interaction logic for TestProgressWindow.xaml
    /// </summary>
    public partial class TestProgressWindow
    {
        public TestProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An empty or null subtitle falls back to the default header resource.
        /// </summary>
        public TestProgressWindow(string title, string subTitle="") : this()
        {
            this.Title = title;
            this.SubTitleTextBlock.Text = string.IsNullOrEmpty(subTitle) 
                ? Resource.Ui_DestinationProgressBarHeader 
                : subTitle;
        }

        TestArgsModel _testArgs;

        public TestArgsModel TestArgs
        {
            get
            {
                return _testArgs;
            }
            set
            {
                // Reassigning the same instance does nothing. Otherwise the old model is
                // unsubscribed before the new one is hooked up.
                if (!ReferenceEquals(_testArgs, value))
                {
                    if (!ReferenceEquals(_testArgs, null))
                    {
                        _testArgs.PropertyChanged -= TestArgsOnPropertyChanged;
                    }

                    _testArgs = value;

                    if (!ReferenceEquals(_testArgs, null))
                    {
                        _testArgs.PropertyChanged += TestArgsOnPropertyChanged;
                        // Checked at once, because a result set before assignment would never
                        // raise a change here.
                        CheckTestArgs(_testArgs);
                    }
                }
            }
        }

        private void TestArgsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSucces changes matter, and they are ignored once the test has been cancelled.
            if (e.PropertyName == "IsSucces")
            {
                var args = sender as TestArgsModel;

                if (!args.IsCancelled)
                {
                    CheckTestArgs(args);
                }
            }
        }

        private void CheckTestArgs(TestArgsModel args)
        {
            var success = args.IsSucces;

            // Null means the test is still running, so the window stays open. True or false closes
            // it with that result.
            if (success != null)
            {
                // The assignment is queued on the window's dispatcher, so it runs on the UI thread
                // whichever thread raised the change.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Setting DialogResult throws if the window was not shown as a dialog or
                        // has already closed. Such exceptions are swallowed.
                        DialogResult = success;
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }));
            }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            var args = TestArgs;
            if (args != null)
            {
                args.IsCancelled = true;
            }
        }

        private void JobCredentialsTestProgressWindow_OnClosed(object sender, EventArgs e)
        {
            var args = TestArgs;
            if (args != null)
            {
                // Closing before any result marks the test cancelled. A finished test is left as
                // it is.
                if (args.IsSucces==null)
                {
                    args.IsCancelled = true;
                }
            }
        }
    }
}
