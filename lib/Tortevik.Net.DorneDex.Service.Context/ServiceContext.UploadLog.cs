using Tortevik.Net.DorneDex.Service.PRINORA.Logging;

namespace Tortevik.Net.DorneDex.Service.Context
{
	/// <summary>
	/// The scheduled upload of the PRINORA log (LogHandler starts and stops it as the web
	/// service's log settings say), made on first use like the context's other services.
	/// </summary>
	public partial class ServiceContext
	{
		private volatile UploadLogSourceService _uploadLogSourceService;

		public UploadLogSourceService UploadLogSourceService
		{
			get
			{
				if (_uploadLogSourceService == null)
				{
					lock (_syncRoot)
					{
						if (_uploadLogSourceService == null)
						{
							_uploadLogSourceService = new UploadLogSourceService(this);
						}
					}
				}
				return _uploadLogSourceService;
			}
		}
	}
}
