/*
 * Serializable outcome of a credentials test: a success flag plus an error message, which ToString
 * prints as name/value pairs.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.ClientContent
{
    [DataContract]
    public class JobCredentialsTestResult
    {
        [DataMember]
        public bool IsSuccess { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        #region Overrides of Object

        public override string ToString()
        {
            return $"{nameof(IsSuccess)}: \"{IsSuccess}\"; {nameof(ErrorMessage)}: \"{ErrorMessage}\"";
        }
        #endregion
    }
}
