using System;
using Net.Tortevik.DorneDex.Log.Plan;

namespace Tortevik.Net.DorneDex.Service.Plans
{
    /// <summary>
    /// The plan in force after an update.
    /// </summary>
    public class PlanUpdateRoutedEventArgs : EventArgs
    {
        public PlanUpdateRoutedEventArgs(PlanInfo planInfo)
        {
            PlanInfo = planInfo;
        }

        public PlanInfo PlanInfo { get; }
    }
}
