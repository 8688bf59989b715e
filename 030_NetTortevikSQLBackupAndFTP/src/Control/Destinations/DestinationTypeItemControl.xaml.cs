/*
 * Turns a navigation request from an element in this control into a DestinationSelected event. The
 * handler takes the DestinationTypeItemModel from the sender's DataContext and passes it on to any
 * subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model.Destination;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Destinations
{
  public partial class DestinationTypeItemControl
  {
    public DestinationTypeItemControl()
    {
      InitializeComponent();
    }

    public event EventHandler<Action1EventArgs<DestinationTypeItemModel>> DestinationSelected;

    private void RaiseDestinationSelected(DestinationTypeItemModel destinationTypeItem)
    {
      // With no subscribers the null-conditional call does nothing.
      DestinationSelected?.Invoke(this, new Action1EventArgs<DestinationTypeItemModel>(destinationTypeItem));
    }

    private void DestinationItem_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // A DataContext that is not a DestinationTypeItemModel gives null, and null is still raised.
      var destinationTypeItem = (sender as FrameworkContentElement).DataContext as DestinationTypeItemModel;

      RaiseDestinationSelected(destinationTypeItem);
    }
  }
}
