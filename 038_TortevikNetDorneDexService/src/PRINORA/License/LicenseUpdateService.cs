/*
 * Refreshes the license on a schedule by calling UpdateLicense. The constructor makes sure a
 * license state exists and subscribes to it. A change of BadRequestDate stops and restarts the
 * schedule, and Start only schedules while a failure date is set.
 */
using System;
using System.ComponentModel;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Tortevik.Net.DorneDex.Service.State.States;

namespace Tortevik.Net.DorneDex.Service.PRINORA.License
{
    public class LicenseUpdateService: BaseServiceSchedule
    {
        protected override string ServiceName => nameof(LicenseUpdateService);

        protected override int RepeatInterval => 82800;

        protected override int DeleayAfterStart => 10;

        private static Logger Log => LogManager.GetCurrentClassLogger();

        public LicenseUpdateService(ServiceContext serviceContext): base( serviceContext )
        {
            // An empty state is created if none exists, so the subscription below has an object to
            // attach to.
            if ( serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject == null )
                serviceContext.ServiceStates.PrinoraLicenseStateManager.EditState( state => new PrinoraLicenseState() );
            serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.PropertyChanged += StateObject_PropertyChanged;
        }

        ~LicenseUpdateService()
        {
            var state = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject;
            if ( state != null )
                state.PropertyChanged -= StateObject_PropertyChanged;
        }

        /// <summary>
        /// BadRequestDate is set by SaveBadState on the first failure and cleared by SaveState on
        /// success; restarting lets Start decide again whether scheduling should run.
        /// </summary>
        private void StateObject_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == nameof( PrinoraLicenseState.BadRequestDate ) )
            {
                Stop();
                Start();
            }
        }

        public override void Action()
        {
            try
            {
                LicenseHandler.UpdateLicense( ServiceContext );
            }
            catch( Exception exception )
            {
                // The error is logged and swallowed so the scheduled action itself does not fail;
                // UpdateLicense has already recorded the bad state.
                Log.Error( exception, nameof(Action) );
            }
        }

        public override void Start()
        {
            // Without a pending failure date, Start returns without starting the base schedule.
            if (!ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.BadRequestDate.HasValue)
            {
                Log.Debug("{0}. Good state of license.", nameof(Start));
                return;
            }
            base.Start();
        }
    }
}
