using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.GoogleDrive.Impl
{
    /// <summary>
    /// Represents configuration of working with Google Drive
    /// </summary>
    public class DriveConfiguration : ConfigurationBase
    {
        private readonly object _syncRoot;

        /// <summary>
        /// Volatile together with the double-checked lock below makes the lazily created access
        /// info visible to other threads.
        /// </summary>
        private volatile IDestinationAccessInfo _accessInfo;

        public DriveConfiguration()
        {
            _syncRoot = new object();
        }

        #region Overrides of ConfigurationBase

        /// <summary>
        /// Возвращает идентификатор типа назначения
        /// </summary>
        public override short DestinationTypeId
        {
            get { return 5; }
        }

        /// <summary>
        /// Gets access information
        /// </summary>
        public override IDestinationAccessInfo AccessInfo
        {
            // Never returns null: a null value, including one assigned through the setter, is
            // replaced by a fresh, empty DriveAccessInfo on the next read.
            get
            {
                if (_accessInfo == null)
                {
                    lock (_syncRoot)
                    {
                        if (_accessInfo == null)
                        {
                            _accessInfo = new DriveAccessInfo();
                        }
                    }
                }
                return _accessInfo;
            }

            set
            {
                // The check is repeated under the lock so concurrent setters with the same value
                // raise the event once. Handlers run while the lock is held.
                if (!ReferenceEquals(_accessInfo, value))
                {
                    lock (_syncRoot)
                    {
                        if (!ReferenceEquals(_accessInfo, value))
                        {
                            _accessInfo = value;
                            RaisePropertyChanged("AccessInfo");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Создает конкретный объект ConfigurationInfo
        /// </summary>
        /// <returns>Конкретный объект ConfigurationInfo</returns>
        protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo()
        {
            return new DriveConfigurationInfo(this);
        }

        /// <summary>
        /// Создает конкретный объект Destination
        /// </summary>
        /// <returns>Конкретный объект Destination</returns>
        protected override IDestination DoCreateDestination()
        {
            return new DriveDestination(this);
        }

        /// <summary>
        /// Создает конкретный объект Configuration
        /// </summary>
        /// <returns>Конкретный объект Configuration</returns>
        protected override IConfiguration DoCreateInstance()
        {
            // The new instance has no access info of its own; its first read creates an empty one.
            return new DriveConfiguration();
        }

        /// <summary>
        /// Копирует свои свойства в переданный объект-приемник
        /// </summary>
        /// <param name="value">Объект-приемник</param>
        protected override void DoCopyTo(IConfiguration value)
        {
        }

        protected override IConfigurationPresenter DoCreateConfigurationPresenter()
        {
            return new DriveConfigurationPresenter(this);
        }
        #endregion Overrides of ConfigurationBase
    }
}
