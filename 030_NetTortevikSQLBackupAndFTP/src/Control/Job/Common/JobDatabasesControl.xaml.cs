/*
 * Opens a database-selection dialog on a copy of the bound model's database items and reports the
 * outcome through events. A DialogCreating handler can veto the dialog, DialogCreated exposes the
 * window before it is shown, and DatabaseItemsSelected passes on the dialog result together with
 * the original model and the edited copy, so subscribers decide what to apply. The button click
 * starts the same flow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms;
using Net.Tortevik.SQLBackupAndFTP.Form;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.Common
{
	public partial class JobDatabasesControl
	{
		public JobDatabasesControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns null when the DataContext has no database items or a DialogCreating handler
		/// vetoes; otherwise it returns whatever ShowDialog returned (true, false or null).
		/// </summary>
		public bool? ExecSelectDatabasesDialog()
		{
			bool? result;
			var model = this.DataContext as IWithDatabaseItems;
			if (model != null && RaiseDialogCreating(model))
			{
				// Each item is rebuilt as a new DatabaseModel from its fields, so the dialog edits
				// this copy, which reaches the original model only through DatabaseItemsSelected
				// subscribers.
				var databaseItems = model.DatabaseItems.Clone((DatabaseModel x) => new DatabaseModel(x.Name, x.IsSystem, x.IsSelected, x.Status, x.SourceDatabaseName));

				var window = new SelectDatabasesWindow
				{
					Owner = Window.GetWindow(this),
					DataContext = databaseItems
				};

				RaiseDialogCreated(window);

				result = window.ShowDialog();

				// Raised for every outcome, including false or null after a cancel, so subscribers
				// must check the first argument before using the copy.
				RaiseDatabaseItemsSelected(result, model, databaseItems);
			}
			else
			{
				result = null;
			}
			return result;
		}
	}
	
	partial class JobDatabasesControl
	{
		public event EventHandler<Func1EventArgs<bool, IWithDatabaseItems>> DialogCreating;
		/// <summary>
		/// With no subscribers the dialog is allowed; otherwise all handlers share one args object
		/// and the Result left there decides.
		/// </summary>
		private bool RaiseDialogCreating(IWithDatabaseItems model)
		{
			var dataArgs = new Func1EventArgs<bool, IWithDatabaseItems>(model);
			if (DialogCreating == null)
			{
				return true;
			}
			DialogCreating(this, dataArgs);
			return dataArgs.Result;
		}
	}

	partial class JobDatabasesControl
	{
		public event EventHandler<Action1EventArgs<Window>> DialogCreated;
		private void RaiseDialogCreated(Window window)
		{
			this.DialogCreated?.Invoke(this, new Action1EventArgs<Window>(window));
		}
	}

	partial class JobDatabasesControl
	{
		public event EventHandler<Action3EventArgs<bool?, IWithDatabaseItems, DatabaseItemsModel>> DatabaseItemsSelected;
		private void RaiseDatabaseItemsSelected(bool? mr, IWithDatabaseItems model, DatabaseItemsModel databaseItems)
		{
			this.DatabaseItemsSelected?.Invoke(this, new Action3EventArgs<bool?, IWithDatabaseItems, DatabaseItemsModel>(mr, model, databaseItems));
		}
	}

	partial class JobDatabasesControl
	{
		private void SelectDatabasesButton_Click(object sender, RoutedEventArgs e)
		{
			this.ExecSelectDatabasesDialog();
		}
	}
}
