/*
 * Builds log message text from a resource template chosen by action type. It fills "{Key}"
 * placeholders from the key/value pairs or, without a template, appends the pairs after the action
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Net.Tortevik.DorneDex.Client.Resources.Data
{
	public static class ExceptionUtility
	{
		public static string GetMessageText( string actionType,
		                                     IEnumerable< KeyValuePair< string, string > > parameters )
		{
			// A missing resource makes GetString return null, which yields an empty builder and
			// sends control to the else branch.
			var sb = new StringBuilder( LogStrings.ResourceManager.GetString( actionType ) );
			if( sb.Length > 0 &&
			    parameters != null )
			{
				foreach( var param in parameters )
				{
					var key = "{" + param.Key + "}";
					sb = sb.Replace( key,
					                 param.Value );
				}
			}
			else
			{
				// Without a template, action "Load" with pairs a=1 and b=2 gives "Load a=1; b=2".
				if( sb.Length == 0 )
				{
					sb.Append( actionType );
				}
				if( parameters != null )
				{
					var paramList = parameters.Select( x => x.Key + "=" + x.Value ).ToArray();
					sb.Append( " " ).Append( string.Join( "; ",
					                                      paramList ) );
				}
			}

			return sb.ToString();
		}

		public static string GetMessageText( string actionType,
		                                     params KeyValuePair< string, string >[] parameters )
		{
			// The cast makes the call resolve to the sequence overload instead of back to this
			// one.
			return GetMessageText( actionType, (IEnumerable< KeyValuePair< string, string > >) parameters );
		}

		public static string CreateHelpLink( this Exception exception )
		{
			return string.Empty;
		}
	}
}
