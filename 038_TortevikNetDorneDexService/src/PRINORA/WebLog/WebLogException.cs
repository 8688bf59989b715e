/*
 * Exception that carries a web-log failure message together with the exception that caused it.
 */
namespace Tortevik.Net.DorneDex.Service.PRINORA.WebLog
{
    using System;


    public class WebLogException : Exception
    {
        public WebLogException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
