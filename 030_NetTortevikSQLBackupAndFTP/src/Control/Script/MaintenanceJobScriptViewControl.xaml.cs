/*
 * Displays a maintenance job's script entry; clicking its hyperlink raises ClickScriptEdit with
 * the ScriptInfoModel taken from the DataContext, so the hosting view can handle editing that
 * script.
 */
using System;
using System.Windows;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Script
{
    public partial class MaintenanceJobScriptViewControl
    {
        public MaintenanceJobScriptViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The event argument wraps the model read from DataContext at click time, not one captured
        /// earlier.
        /// </summary>
        public event EventHandler<Action1EventArgs<ScriptInfoModel>> ClickScriptEdit;

        private void RaiseClickScriptEdit(ScriptInfoModel model)
        {
            ClickScriptEdit?.Invoke(this, new Action1EventArgs<ScriptInfoModel>(model));
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            var model = DataContext as ScriptInfoModel;
            // A missing or differently typed DataContext makes the click a no-op.
            if (model != null)
            {
                RaiseClickScriptEdit(model);
            }
        }
    }
}
