/*
 * Extension methods that move connection settings between the UI models and a local client-content
 * service channel. Lists are loaded through GetConnectionItemsAsync, and the edit form through the
 * parameter-driven LoadAsync and GetConnectionAsync. Save, delete and test send model data
 * converted by ConnectionFactory over a channel factory created for each call. Save and delete
 * mark the affected list row as busy for the duration of the call and apply the result to the list
 * through the app model's dispatcher. Errors are logged and rethrown, except for a cancelled
 * connection test, which returns null.
 */
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Connection;
using DorneDex.App.Context.Model.Job;
using DorneDex.App.Context.Model.Machine;
using DorneDex.App.Context.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Tortevik.SqlServerMeta;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace DorneDex.App.Context.Controller
{
	public static class ConnectionController
	{
        public static async Task LoadAsync(this ConnectionListModel connectionList, CancellationToken ct = default(CancellationToken))
        {
            // A null server-type filter is passed on to the service unchanged.
            var items = await GetConnectionItemsAsync(null, ct);
            
            // Items receives a new collection instead of having the old one cleared, so anything
            // still holding the previous instance does not see the reload. The
            // ObservableCollection constructor enumerates the lazy projection, and that is where
            // each ConnectionItemModel is created.
            connectionList.Items = new ObservableCollection<ConnectionItemModel>(items);
        }

        public static async Task LoadAsync(this ConnectionEditModel connectionEdit, object parameter, CancellationToken ct = default(CancellationToken))
		{
			var log = Log;
			log.Debug("{0}. Begin. ConnectionEdit: \"{1}\"; Parameter: \"{2}\".",
				nameof(LoadAsync), connectionEdit, parameter);

			try
			{
                // A null parameter clears the form for a new connection and starts with an empty
                // server type selection.
                if (parameter == null)
                {
                    connectionEdit.Value = null;
                    connectionEdit.ServerType = new ServerTypeModel();
				}
                else if (parameter is ConnectionItemModel connectionItem)
                {
                    // A list row without a local id cannot be loaded, so it is rejected before any
                    // service call.
                    if (connectionItem.Id?.LocalId == null)
                    {
						throw new ArgumentException("Cannot load connection settings. Connection id is null.", nameof(parameter));
                    }

                    // Определение типа сервера.
                    if (connectionEdit.Value == null || connectionEdit.Value.Id?.LocalId != connectionItem.Id.LocalId)
                    {
						// The form reloads only when it holds a different connection, so opening
						// the same row again keeps unsaved edits; for example, a row with local id
						// 7 while the form already shows id 7 leaves the form untouched. The
						// server type is taken from the form's own ServerTypes entries.
						connectionEdit.ServerType = connectionEdit.ServerTypes.FirstOrDefault(
							x => x.ServerType.Value == connectionItem.ServerType.Value);
						// GetConnectionAsync falls back to a default model of this server type
						// when the service returns no data.
						connectionEdit.Value = await GetConnectionAsync(connectionItem.Id.LocalId.Value, connectionEdit.ServerType.ServerType.Value, ct);
                    }
                }
                else if (parameter is long)
                {
                    // A raw local id uses the server type already selected on the form; as above,
                    // loading the same id twice makes no second service call.
                    if (connectionEdit.Value == null || connectionEdit.Value.Id.LocalId != (long)parameter)
                    {
                        connectionEdit.Value = await GetConnectionAsync((long)parameter, connectionEdit.ServerType.ServerType.Value, ct);
                    }
                }
                else if (parameter is ServerType)
                {
					var serverType = (ServerType)parameter;
					var connection = connectionEdit.Value;
					// Choosing the server type that is already shown keeps the current values; any
					// other choice replaces them with defaults for that type, discarding the
					// fields of the previous type.
					if (connection != null && connection.ServerType.Value == serverType)
                    {
                        /* Тип не изменился. Ничего не делаем. */
                    }
                    else
                    {
                        connectionEdit.Value = ConnectionFactory.CreateDefault(serverType);
                    }
				}
				else
				{
					// Any other parameter type ends up here, including a boxed int, because it
					// does not match the long case.
					throw new ArgumentOutOfRangeException(nameof(parameter), parameter, @"Parameter type is not supported. Class: ""ConnectionController"".");
				}
			}
			catch(Exception ex)
			{
				log.Error(ex, nameof(LoadAsync));
				throw;
			}

			log.Debug("{0}. Return.", nameof(LoadAsync));
		}

		/// <summary>
		/// Сохраняет параметры подключения на сервере резервного копирования.
		/// </summary>
		/// <returns>Локальный идентификатор сохраненного подключения.</returns>
        public static async Task<long> SaveConnectionAsync(this ConnectionListModel connectionList, AbstractConnectionModel connection, CancellationToken ct = default(CancellationToken))
        {
			var log = Log;
			log.Debug("{0}. Begin. ConnectionList: \"{1}\"; Connection: \"{2}\".", 
				nameof(SaveConnectionAsync), connectionList, connection);

			ConnectionItemModel item = null;

            try
            {
                // Преобразование контекстных данных для передачи сервису.
                if (connection == null)
                {
                    throw new ArgumentNullException(nameof(connection));
                }

				// A connection without a local id is new and has no list row yet, so no row is
				// marked busy for it.
				if (connection.Id?.LocalId != null)
				{
					item = connectionList.Items.FirstOrDefault(x => x.Id?.LocalId == connection.Id.LocalId);
				}

				// The busy flags are set before the service call; once set, the finally block
				// clears them whether the save succeeds or throws.
				connection.IsEditing = true;
				if (item != null)
				{
					item.IsEditing = true;
				}

				var serviceData = ConnectionFactory.ToServiceInfo(connection);

				// A fresh channel factory is created for this call only.
				var response = await Net.Tortevik.DorneDex.Log.Communication.LocalChannels.CreateClientContentChannelFactory().UsingAsync(
					x => x.SaveConnection(serviceData),
					ct);
				if (response.IsSuccess)
                {
                    // A successful response must still carry the saved connection and its local
                    // id; if either is missing, the save is treated as failed.
                    if (response.Value == null)
                    {
						throw new InvalidOperationException("Failed to save connection settings. Response with null value.");
                    }

                    var responseModel = response.Value.ToItemModel();
                    if (responseModel.Id?.LocalId == null)
                    {
						throw new InvalidOperationException("Failed to save connection settings. Response id has null value.");
                    }

					var localId = responseModel.Id.LocalId.Value;

                    // The row is looked up again by the id the service returned, because a new
                    // connection only gets its local id here. For example, a new connection saved
                    // as id 15 finds no row and is appended, while a re-saved id 15 updates the
                    // existing row, whose busy flag the finally block then clears.
                    item = connectionList.Items.FirstOrDefault(x => x.Id?.LocalId == responseModel.Id?.LocalId);
                    if (item == null)
                    {
                        // Добавление новой записи.
                        AppModel.Instance.InvokeInDispatcher(
                            () =>
								connectionList.Items.Add(responseModel)
                            );
					}
                    else
                    {
                        // Обновление записи.
                        AppModel.Instance.InvokeInDispatcher(
                            () =>
                            {
								// Only the name and version of an existing row are refreshed from
								// the response.
								item.Name = responseModel.Name;
								item.Version = responseModel.Version;
                            });
                    }

					log.Debug("{0}. Return: \"{1}\".", nameof(SaveConnectionAsync), localId);
					return localId;
                }
                else
                {
                    // An unsuccessful response becomes an exception that carries the service's
                    // message.
                    throw new InvalidOperationException(response.Message);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(SaveConnectionAsync));
                throw;
            }
            finally
			{
				connection.IsEditing = false;
				if (item != null)
				{
					item.IsEditing = false;
				}
			}
		}

		/// <summary>
		/// Удаляет с сервера резервного копирования параметры подключения.
		/// </summary>
		public static async Task DeleteConnectionAsync(this ConnectionListModel connectionList, long connectionLocalId, CancellationToken ct = default(CancellationToken))
		{
			var log = Log;
			log.Debug("{0}. ConnectionList: \"{1}\"; ConnectionLocalId: \"{2}\"",
				nameof(DeleteConnectionAsync), connectionList, connectionLocalId);

			ConnectionItemModel item = null;

			try
			{
                // Rows without an id object are skipped instead of causing an exception.
                item = connectionList.Items.FirstOrDefault(
					x =>
					{
						var currentId = x.Id;
						if (currentId == null)
						{
							return false;
						}

						return currentId.LocalId == connectionLocalId;
					});
				if (item != null)
				{
					item.IsDeleting = true;
				}

				// The local id is wrapped in a JobCredentialsId for the service call.
				var connectionId = new Net.Tortevik.Client.Common.SyncToGlobalDB.JobCredentialsId(connectionLocalId);

				// The service call is made even when no row matches, and its return value is not
				// examined; only an exception keeps the row from being removed.
				await Net.Tortevik.DorneDex.Log.Communication.LocalChannels.CreateClientContentChannelFactory().UsingAsync(
					x => x.DeleteJobCredentialsInfo(connectionId),
					ct);
				if (item != null)
				{
					// The row is removed only after the service call has completed.
					AppModel.Instance.InvokeInDispatcher(
						() => connectionList.Items.Remove(item));
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, nameof(DeleteConnectionAsync));
				throw;
			}
			finally
			{
				if (item != null)
				{
					// The flag is cleared even on a row that was just removed from the list.
					item.IsDeleting = false;
				}
			}

			log.Debug("{0}. Return", nameof(DeleteConnectionAsync));
		}

		/// <summary>
		/// Проверяет на сервере резервного копирования подключение.
		/// </summary>
		/// <returns>Сообщение о результате проверки; null - проверка отменена.</returns>
		public static async Task<string> TestConnectionAsync(this AbstractConnectionModel connection, CancellationToken ct = default(CancellationToken))
		{
			var log = Log;
			log.Debug("{0}. Begin. Connection: \"{1}\".",
				nameof(TestConnectionAsync), connection);
			string ret;

			try
			{
				var serviceData = ConnectionFactory.ToServiceInfo(connection);

				var response = await Net.Tortevik.DorneDex.Log.Communication.LocalChannels.CreateClientContentChannelFactory().UsingAsync(
					x => x.TestConnection(serviceData),
					ct);
				// On success the service's value is the message, and on failure the service's
				// message text is, so both outcomes come back as a string instead of an exception.
				ret = response.IsSuccess ? response.Value : response.Message;
			}
			catch (Exception ex)
			{
				log.Error(ex, nameof(TestConnectionAsync));
				// An exception raised while cancellation is requested is still logged, but the
				// method reports a cancelled test by returning null instead of throwing.
				if (ct.IsCancellationRequested)
				{
					ret = null;
				}
				else
				{
					throw;
				}
			}

			log.Debug("{0}. Return: \"{1}\".",
				nameof(TestConnectionAsync), ret);
			return ret;
		}

		private async static Task<IEnumerable<ConnectionItemModel>> GetConnectionItemsAsync(ServerType[] serverTypes, CancellationToken ct = default(CancellationToken))
		{
			// serverTypes goes to the service as given; the list loader passes null.
			var channelItems = await Net.Tortevik.DorneDex.Log.Communication.LocalChannels.CreateClientContentChannelFactory().UsingAsync(
				x => x.GetJobCredentialsShortItems(serverTypes),
				ct);

            // The projection is lazy, so each ConnectionItemModel is built when the caller
            // enumerates the result.
            return channelItems.Select(x => new ConnectionItemModel(x));
		}

		private async static Task<AbstractConnectionModel> GetConnectionAsync(long localId, ServerType serverType, CancellationToken ct = default(CancellationToken))
		{
			var response = await Net.Tortevik.DorneDex.Log.Communication.LocalChannels.CreateClientContentChannelFactory().UsingAsync(
				x => x.GetConnection(localId),
				ct);
			AbstractConnectionModel ret;
			if (response.IsSuccess)
			{
                // A success without data yields a default model of the requested server type, so
                // the form always receives a model to edit.
                ret = response.Value?.ToDataModel() ?? ConnectionFactory.CreateDefault(serverType);
            }
			else
			{
				throw new InvalidOperationException(response.Message);
			}

			return ret;
		}

		#region Работа с настройками подключения Windows аккаунта.

		/// <summary>
		/// Возвращает имя текущего Windows аккаунта в формате: Domain\User.
		/// </summary>
		public static string GetCurrentWindowsAccountName()
		{
			// The domain and user names come from the environment of the account this process runs
			// under.
			return LocalSqlCredentialsInfo.CombineUserName(Environment.UserDomainName, Environment.UserName);
		}

		#endregion

		#region Вспомогательные методы

		/// <summary>
		/// Формирует отображаемое имя элемента спика.
		/// </summary>
		internal static string GetConnectionDisplayName(this ConnectionItemModel connectionItem)
        {
            // Only a local SQL Server row named "." (surrounding spaces are ignored, so " . "
            // matches too) shows the localized default name; every other row shows its Name
            // unchanged, which may be null.
            return connectionItem.ServerType.Value == ServerType.LocalSqlServer
                && ".".Equals(connectionItem.Name?.Trim())
                    ? Resource.SqlConnectionDefaultName
                    : connectionItem.Name;
		}

		#endregion



		private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();
	}
}
