using DorneDex.App.Context.Model.App;

namespace DorneDex.App.Context.Model.Registration
{
  /// <summary>
  /// Main space interface.
  /// </summary>
  public interface IMainSpace
  {
    /// <summary>
    /// Application data.
    /// </summary>
    AppModel App { get; }
  }
}
