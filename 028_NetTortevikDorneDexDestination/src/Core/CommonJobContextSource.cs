/*
 * Resolves a job context by calling each handler of the multicast delegate in subscription order
 * and returning the first non-null result. It yields null when no handler is set or every handler
 * returns null.
 */
using System;
using System.Linq;

namespace Net.Tortevik.DorneDex.Destination.Core
{
  /// <summary>
  /// The true flag makes any reference to this class a compile error rather than a warning.
  /// </summary>
  [Obsolete("No", true)]
  public static class CommonJobContextSource
  {
    #region Public

    public static Func<IJobContext> RequestJobContext { get; set; }

    public static IJobContext GetJobContext()
    {
      IJobContext result = null;
      Func<IJobContext> requestJobContext = RequestJobContext;
      if (requestJobContext != null)
      {
        foreach (Func<IJobContext> requestJobContextItem in requestJobContext.GetInvocationList().Cast<Func<IJobContext>>())
        {
          result = requestJobContextItem();
          if (result != null)
          {
            break;
          }
        }
      }
      return result;
    }

    #endregion Public
  }

}
