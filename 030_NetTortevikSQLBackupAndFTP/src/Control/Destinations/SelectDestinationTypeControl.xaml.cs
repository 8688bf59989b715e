/*
 * Collects destination type choices from hyperlink clicks and from nested
 * DestinationTypeItemControl events, then re-raises each one as this control's own
 * DestinationSelected event. In both cases the DestinationTypeItemModel is read from the sender's
 * DataContext. Features links are opened separately through Process.Start, and any failure is
 * shown with App.ShowErrorMessage.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model.Destination;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Destinations
{
  public partial class SelectDestinationTypeControl
  {
    public SelectDestinationTypeControl()
    {
      InitializeComponent();
    }

    public event EventHandler<Action1EventArgs<DestinationTypeItemModel>> DestinationSelected;

    private void RaiseDestinationSelected(DestinationTypeItemModel destinationTypeItem)
    {
      DestinationSelected?.Invoke(this, new Action1EventArgs<DestinationTypeItemModel>(destinationTypeItem));
    }

    private void DestinationHyperlink_OnClick(object sender, RoutedEventArgs e)
    {
      // If the hyperlink's DataContext is not a DestinationTypeItemModel, null is raised.
      var destinationTypeItem = (sender as Hyperlink).DataContext as DestinationTypeItemModel;

      RaiseDestinationSelected(destinationTypeItem);
    }

    private void FeaturesHyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      try
      {
        // The URI string is handed to Process.Start, and the using block releases the returned
        // Process right away.
        using (Process.Start(e.Uri.ToString()))
        {
        }
      }
      catch (Exception ex)
      {
        // Any exception from starting the link is shown to the user and does not propagate.
        App.ShowErrorMessage(ex);
      }
    }

    private void DestinationTypeItemControl_OnDestinationSelected(object sender, Action1EventArgs<DestinationTypeItemModel> e)
    {
      // The model in the inner event's arguments is ignored and read again from the raising item
      // control's DataContext.
      var destinationTypeItem = (sender as FrameworkElement).DataContext as DestinationTypeItemModel;

      RaiseDestinationSelected(destinationTypeItem);
    }
  }
}
