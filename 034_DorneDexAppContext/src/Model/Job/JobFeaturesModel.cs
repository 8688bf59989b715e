/*
 * Reports whether editing jobs is allowed. The flag is read once from the product provider's info
 * on first access and cached for the lifetime of the model.
 */
using Net.Tortevik.DorneDex.Provider.Context;
using DorneDex.App.Context.Model.Common;


namespace DorneDex.App.Context.Model.Job
{
    public class JobFeaturesModel : DataModel
    {
        public JobFeaturesModel()
        {
        }

        public bool IsAllowEditJobs
        {
            get
            {
                if (_isAllowEditJobs == null)
                {
                    lock (SyncRoot)
                    {
                        // The ?? re-checks under the lock, so only the first thread to enter
                        // queries the provider.
                        _isAllowEditJobs = _isAllowEditJobs ?? (_isAllowEditJobs = ProductInfo.ProductProvider.ProductInfo.IsAllowEditJobs);
                    }
                }

                return _isAllowEditJobs.Value;
            }
        }

        private bool? _isAllowEditJobs;
    }
}
