/*
 * Base for registration screens that each hang off one AppModel. The constructor requires a
 * non-null app, except in design mode, where App may stay null.
 */
using System;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Common;


namespace DorneDex.App.Context.Model.Registration
{
    public abstract class AbstractMainSpace : DataModel, IMainSpace
    {
        /// <exception cref="ArgumentNullException"><paramref name="app"/> is <see langword="null"/>.</exception>
        protected AbstractMainSpace(AppModel app)
        {
            if (!IsDesignMode && (app == null))
            {
                throw new ArgumentNullException(nameof(app));
            }

            App = app;
        }

        public AppModel App { get; }
    }
}
