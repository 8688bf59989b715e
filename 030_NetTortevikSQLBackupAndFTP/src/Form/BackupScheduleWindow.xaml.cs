/*
 * Code-behind for a dialog that edits a backup schedule held in a ScheduleInfoModel. On first
 * activation it gives the data context to a ModelWatcher and calculates the schedule plan once.
 * After that, watcher change events trigger recalculation through ObserveModelWatcher, but only
 * while _allowPlanCalculation is true. Closing detaches the model and clears that flag. The two
 * link handlers clear the flag while they replace plan data, then run one calculation themselves.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;
using System.Windows.Navigation;
using Net.Tortevik.PRINORA.Context.Model.Job.Schedule;
using Net.Tortevik.PRINORA.Context.Watcher;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
    /// <summary>
    ///     Window which is used to show all information about the backup schedule.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Needs to be like that, because the framework will generate a .g.cs file also from the xaml part.")]
    public partial class BackupScheduleWindow
    {
        /// <summary>
        /// OnActivated fires each time the window regains focus, so this flag makes attaching and
        /// detaching happen once per show/close cycle.
        /// </summary>
        private bool _shown;
        private ModelWatcher _modelWatcher;
        /// <summary>
        /// Gates watcher-driven recalculation. It is false before first activation, after close,
        /// and while the link handlers rewrite plan data.
        /// </summary>
        private bool _allowPlanCalculation;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackupScheduleWindow"/> class.
        /// </summary>
        public BackupScheduleWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Occurs after the window will be activated.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Without this guard, every refocus would reattach the model and recalculate.
            if (!_shown)
            {
                _shown = true;
                var viewModel = DataContext as ScheduleInfoModel;
                if (viewModel != null)
                {
                    SetDataContext(viewModel);
                }
                // The flag is raised only after SetDataContext, so watcher events caused by
                // assigning the model are ignored. The explicit calculation in SetDataContext is
                // then the only one.
                _allowPlanCalculation = true;
            }
        }

        /// <summary>
        /// Occurs after the window was closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (_shown)
            {
                _shown = false;
                var viewModel = DataContext as ScheduleInfoModel;
                if (viewModel != null)
                {
                    DropDataContext(viewModel);
                }
                // Cleared after close so that any late watcher event does not recalculate on a
                // closed window.
                _allowPlanCalculation = false;
            }
        }

        private void SetDataContext(ScheduleInfoModel dataContext)
        {
            ModelWatcher.Model = dataContext;
            // An explicit run is needed because, on first activation, the gate flag is still false
            // and watcher events will not calculate.
            dataContext.CalcSchedulePlan.Execute(null);
        }

        private void DropDataContext(ScheduleInfoModel dataContext)
        {
            ModelWatcher.Model = null;
        }

        private void SaveAndCloseOnClick(object sender, RoutedEventArgs e)
        {
            // Runs before DialogResult is set, because setting it closes the modal dialog.
            CorrectScheduleSettings();
            DialogResult = true;
        }

        private void LoadATypicalBackupTypeOnClick(object sender, RequestNavigateEventArgs e)
        {
            var viewModel = DataContext as ScheduleInfoModel;
            if (viewModel != null)
            {
                // Watcher recalculation stays suppressed while the nested dialog changes the
                // model. A single calculation follows it, and the finally block restores the flag
                // even if the dialog throws.
                _allowPlanCalculation = false;
                try
                {
                    var selectTypicalBackupPlanWindow =
                        new SelectTypicalBackupPlanWindow
                        {
                            Owner = Window.GetWindow(this),
                            DataContext = new ScheduleTypicalPlanModel(viewModel)
                        };
                    selectTypicalBackupPlanWindow.ShowDialog();

                    viewModel.CalcSchedulePlan.Execute(null);
                }
                finally
                {
                    _allowPlanCalculation = true;
                }
            }
        }

        private void ResetToDefaultsOnClick(object sender, RequestNavigateEventArgs e)
        {
            var viewModel = DataContext as ScheduleInfoModel;
            if (viewModel != null)
            {
                _allowPlanCalculation = false;
                try
                {
                    // The default plan is copied from the entry at index 1 of the typical plan
                    // list, so that list must hold at least two entries.
                    viewModel.BackupInfos =
                        new ScheduleBackupPlanModel()
                        {
                            BackupInfos = new ScheduleTypicalPlanModel(viewModel).PlanList[1].BackupInfos,
                            Name = string.Empty
                        };
                    // One calculation after the whole replacement, instead of one per watcher
                    // event.
                    viewModel.CalcSchedulePlan.Execute(null);
                }
                finally
                {
                    _allowPlanCalculation = true;
                }
            }
        }

        private void BackupScheduleWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            WindowTools.RemoveIcon(this);
        }

        private void BackupScheduleWindow_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Before first activation OnActivated does the attaching, and after close nothing
            // should be attached, so changes only matter while shown.
            if (_shown)
            {
                var viewModel = e.OldValue as ScheduleInfoModel;
                if (viewModel != null)
                {
                    DropDataContext(viewModel);
                }
                viewModel = e.NewValue as ScheduleInfoModel;
                if (viewModel != null)
                {
                    SetDataContext(viewModel);
                }
            }
        }

        /// <summary>
        /// returns the model watcher without creating a new one each time this method is called
        /// </summary>
        protected ModelWatcher ModelWatcher
        {
            get
            {
                // Created on first access and reused, so event handlers are subscribed only once.
                return _modelWatcher ?? (_modelWatcher = CreateModelWatcher());
            }
        }

        /// <summary>
        /// Creates a new instane of a ModelWatcher.
        /// </summary>
        private ModelWatcher CreateModelWatcher()
        {
            var ret = new ModelWatcher(true, new string[0]);
            Action observeAction = new Action(ObserveModelWatcher);

            // Both property changes and model status changes lead to the same gated recalculation.
            ret.PropertyChanged += (sender, args) => observeAction();
            ret.ModelStatusChanged += (o, eventArgs) => observeAction();

            return ret;
        }

        private void CorrectScheduleSettings()
        {
            var scheduleInfoModel = DataContext as ScheduleInfoModel;
            if (scheduleInfoModel != null)
            {
                foreach (var scheduleBackupInfoModel in scheduleInfoModel.BackupInfos.BackupInfos)
                {
                    // An entry is disabled only when both parts are zero. For example, 0 h 0 min
                    // gets disabled, while 0 h 30 min stays as it is.
                    if (scheduleBackupInfoModel.Hours == 0 && scheduleBackupInfoModel.Minutes == 0)
                    {
                        scheduleBackupInfoModel.IsEnabled = false;
                    }
                }
            }
        }

        private void ObserveModelWatcher()
        {
            // Reads the field rather than the property, so this check never creates a watcher.
            if (_allowPlanCalculation && _modelWatcher != null)
            {
                var viewModel = _modelWatcher.Model as ScheduleInfoModel;
                if (viewModel != null)
                {
                    viewModel.CalcSchedulePlan.Execute(null);
                }
            }
        }
    }
}
