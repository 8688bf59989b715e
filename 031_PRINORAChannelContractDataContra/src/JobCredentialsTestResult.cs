using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
    /// <summary>
    /// Test result for connecting to a service with job credentials
    /// </summary>
    [DataContract]
    public class JobCredentialsTestResult
    {
        /// <summary>
        /// Flag indicating that the credentials are successfully used to connect to the service
        /// </summary>
        [DataMember]
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message indicating why the connection failed
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
