using System.Windows.Input;

namespace DorneDex.App.Context.Model.Common
{
  /// <summary>
  /// Interface for command in dialog with groups.
  /// </summary>
  public interface IGroupedCommand : ICommand
  {
    /// <summary>
    /// Group name.
    /// </summary>
    string GroupName { get; set; }
  }
}
