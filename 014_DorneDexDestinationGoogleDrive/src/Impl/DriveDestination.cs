using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.GoogleDrive.Impl
{
    /// <summary>
    /// Представляет назначение Google Drive
    /// </summary>
    public class DriveDestination : DestinationBase
    {
        #region Constructors

        public DriveDestination(IConfiguration configuration)
            : base(configuration)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets  name of Google Drive
        /// </summary>
        public override string Name => Strings.Wc_GoogleDriveServiceName;

        /// <summary>
        /// Определяет поддерживаемые назначением параметры
        /// </summary>
        public override DestinationFeatureEnum Features => DestinationFeatureEnum.FolderSupported;


        #endregion Properties

        #region Overrides of DestinationBase

        /// <summary>
        /// Создает конкретный объект Соединения
        /// </summary>
        /// <returns>Конкретный объект Соединения</returns>
        protected override IConnection DoCreateConnection()
        {
            // Each call makes a new connection, so its client and root folder cache are not shared
            // with other connections.
            return new DriveConnection(this);
        }

        /// <summary>
        /// Создает конкретный объект работы с файлами
        /// </summary>
        /// <returns>Конкретный объект работы с файлами</returns>
        protected override IFileHandler DoCreateFileHandler()
        {
            // On open, DriveConnection sets this handler's CurrentFolder to the root or to the job
            // folder.
            return new DriveFileHandler(this);
        }

        /// <summary>
        /// Создает конкретный объект проверки
        /// </summary>
        /// <returns>Конкретный объект проверки</returns>
        protected override ITest DoCreateTest()
        {
            return new DriveTest(this);
        }
        #endregion Overrides of DestinationBase
    }
}
