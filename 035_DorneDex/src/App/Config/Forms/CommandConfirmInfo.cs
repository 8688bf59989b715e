/*
 * Collects the settings for a confirmation dialog: the owner window, an asynchronous command that
 * takes a parameter and a cancellation token, the dialog texts, cancel and close flags,
 * immediate-run and countdown options. Callers set the properties and then call CreateDataModel,
 * which copies every setting except Owner into a new CommandConfirmModel. Owner stays on this
 * object and never reaches the model.
 */
namespace DorneDex.App.Config.Forms {


    /// <summary>
    /// Using to isolate <see cref="System.TypeInitializationException"/> of the <see cref="DorneDex.App.Context.Context.CommandConfirmService"/> from <see cref="DorneDex.App.Context.Context.App"/>
    /// </summary>
    public class CommandConfirmInfo {

        /// <summary>
        /// Owner window of dialog
        /// </summary>
        public System.Windows.Window Owner { get; set; }

        /// <inheritdoc cref="DorneDex.App.Context.Model.Common.CommandConfirmModel.CommandAction"/>
        public System.Func<object, System.Threading.CancellationToken, System.Threading.Tasks.Task> CommandAction { get; set; }

        /// <inheritdoc cref="DorneDex.App.Context.Model.Common.CommandConfirmModel.CommandGroupName"/>
        public string CommandGroupName { get; set; }

        /// <inheritdoc cref="DorneDex.App.Context.Model.Common.CommandConfirmModel.Parameter"/>
        public object CommandParameter { get; set; }

        /// <summary>
        /// Title of dialog
        /// </summary>
        public string Title { get; set; }

        /// <inheritdoc cref="DorneDex.App.Context.Model.Common.CommandConfirmModel.Header"/>
        public string Header { get; set; }

        /// <inheritdoc cref="DorneDex.App.Context.Model.Common.CommandConfirmModel.Text"/>
        public string Text { get; set; }

        /// <inheritdoc cref="DorneDex.App.Context.Model.Common.CommandConfirmModel.ProgressText"/>
        public string ProgressText { get; set; }

        /// <inheritdoc cref="DorneDex.App.Context.Model.Common.CommandConfirmModel.SuccessText"/>
        public string SuccessText { get; set; }

        /// <inheritdoc cref="DorneDex.App.Context.Model.Common.CommandConfirmModel.CanCancel"/>
        public bool CanCancel { get; set; }

        /// <inheritdoc cref="DorneDex.App.Context.Model.Common.CommandConfirmModel.CanCloseInProgress"/>
        public bool CanCloseInProgress { get; set; }

        /// <inheritdoc cref="DorneDex.App.Context.Model.Common.CommandConfirmModel.RunCommandImmediately"/>
        public bool RunCommandImmediately { get; set; }

        /// <inheritdoc cref="DorneDex.App.Context.Model.Common.CommandConfirmModel.CountdownSeconds"/>
        public int CountdownSeconds { get; set; }


        /// <summary>
        /// <inheritdoc cref="CommandConfirmInfo"/>
        /// </summary>
        public DorneDex.App.Context.Model.Common.CommandConfirmModel CreateDataModel() {
            // The action, group name, title, header, text and progress text go through the
            // constructor in that order, so swapping two of the string arguments would silently
            // swap the dialog texts. The other six values are assigned by the initializer after
            // the constructor runs, and CommandParameter is stored as the model's Parameter. Each
            // call builds a fresh model from the current values, so changing this object
            // afterwards does not affect a model that already exists.
            return new DorneDex.App.Context.Model.Common.CommandConfirmModel(this.CommandAction, this.CommandGroupName, this.Title, this.Header, this.Text, this.ProgressText) {
                Parameter = this.CommandParameter,
                CanCloseInProgress = this.CanCloseInProgress,
                SuccessText = this.SuccessText,
                CanCancel = this.CanCancel,
                RunCommandImmediately = this.RunCommandImmediately,
                CountdownSeconds = this.CountdownSeconds
            };
        }
    }
}
