/*
 * Gives server types a localized display name and a fixed API identifier, and infers a type from a
 * server string when it is Undefined. GetName falls back to the enum's own name for unlisted
 * types, while GetApiName throws ArgumentOutOfRangeException for them, Undefined included.
 */
using System;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Job.Core.Ext
{
	using ServerType = global::Tortevik.SqlServerMeta.ServerType;

	public static class ServerTypeExt
	{
		public static string GetName( this ServerType serverType )
		{
			switch( serverType )
			{
				case ServerType.LocalSqlServer:
				{
					return Strings.Enum_ServerType_LocalSqlServer;
				}
				case ServerType.AzureSqlServer:
				{
					return Strings.Enum_ServerType_AzureSqlServer;
				}
				case ServerType.AmazonRdsSqlServer:
				{
					return Strings.Enum_ServerType_AmazonRdsSqlServer;
				}
				case ServerType.RemoteSqlServer:
				{
					return Strings.Enum_ServerType_RemoteSqlServer;
				}
				case ServerType.MySqlServer:
				{
					return Strings.Enum_ServerType_MySqlServer;
				}
				case ServerType.PhpMyAdminServer:
				{
					return Strings.Enum_ServerType_PhpMyAdminServer;
				}
                case ServerType.PostgreSql:
                {
                    return Strings.Enum_ServerType_PostgreSql;
                }
				default:
				{
					return serverType.ToString();
				}
			}
		}

		/// <summary>
		/// These identifiers are fixed strings, unlike the localized names returned by GetName.
		/// </summary>
		public static string GetApiName( this ServerType serverType )
		{
			switch( serverType )
			{
				case ServerType.LocalSqlServer:
					return "sql_server_local";
				case ServerType.RemoteSqlServer:
					return "sql_server_remote";
				case ServerType.AzureSqlServer:
					return "sql_server_azure";
				case ServerType.AmazonRdsSqlServer:
					return "sql_server_amazon";
				case ServerType.MySqlServer:
					return "mysql";
				case ServerType.PhpMyAdminServer:
					return "mysql_phpmyadmin";
                case ServerType.PostgreSql:
	                return "postgresql";
				default:
					throw new ArgumentOutOfRangeException( nameof(serverType), serverType, "Server type is not supported." );
			}
		}

		/// <summary>
		/// Delegates to the log layer's evaluator of the same name.
		/// </summary>
		public static ServerType EvaluateServerType( string server ) 
		{
			return global::Net.Tortevik.DorneDex.Log.ClientContent.Ext.ServerTypeExt.EvaluateServerType( server );
		}

		/// <summary>
		/// Only Undefined triggers evaluation; e.g. MySqlServer is returned unchanged whatever the
		/// server string is.
		/// </summary>
		public static ServerType EvaluateServerType( this ServerType value, string server )
		{
			return value == ServerType.Undefined ? EvaluateServerType( server ) : value;
		}
	}
}
