using System;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Messages.Core;

using Net.Tortevik.DorneDex.Tools;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.Handling
{
    /// <summary>
    /// Класс предназначен для обработки событий, связанных с планом работ.
    /// </summary>
    internal static class PlanAction
    {
        /// <summary>
        /// тут все достаточно просто, по идее план работ должен состоять с нами в однй базе данных,
        /// поэтому просто делаем обновление.
        /// </summary>
        [Obsolete]
        public static object PlanChanged(IMessage message, ServiceContext context)
        {
            var actionResult = new DataActionResult();

            try
            {
                // The plan is reloaded only when the context is not local. For a local context the
                // call reports success without touching the plan.
                if (!context.IsLocal)
                    context.Plan.UpdatePlan();

                actionResult.IsSuccess = true;
                actionResult.Error = null;
                actionResult.Message = null;
            }
            catch (Exception ex)
            {
                // The failure goes back in the result and is also logged. The caller receives no
                // exception.
                actionResult.IsSuccess = false;
                actionResult.Error = ex;
                actionResult.Message = ex.GetFullMessage(128, " > ");

                var log = new SystemEventLog(true);
                log.WriteError(1, Strings.Ws_PlanChangedFailed + Environment.NewLine + ex.GetFullMessage(128, " > "), ex.StackTrace);
            }

            return actionResult;
        }
    }
}
