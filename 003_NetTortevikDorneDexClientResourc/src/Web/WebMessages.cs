/*
 * Looks up the error message for an HTTP status code, first as fixed text and then as a template
 * that takes the service name.
 */
using Net.Tortevik.DorneDex.Client.Resources.Data;
using System;

namespace Net.Tortevik.DorneDex.Client.Resources.Web
{

  public static class WebMessages
  {

    public static string GetMessage( Int32 httpStatusCode,
                                     String serviceName )
    {
      String message = WebStrings.ResourceManager.GetString( String.Format( "Error{0}Message",
                                                                            httpStatusCode ) );
      // For status 404 without "Error404Message", "Error404Message1" is formatted with
      // serviceName; if neither exists, null is returned.
      if( message == null )
      {
        var format = WebStrings.ResourceManager.GetString( String.Format( "Error{0}Message1",
                                                                          httpStatusCode ) );
        if( format != null )
        {
          message = String.Format( format,
                                   serviceName );
        }
      }
      return message;
    }

  }

}
