using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    /// <summary>
    ///     객체백업시작결과(ObjectBeginBackupResult)에 대한 클래스선언
    /// </summary>
    [DataContract]
    public class ObjectBeginBackupResult
    {
        /// <summary>
        ///     백업표식
        /// </summary>
        [DataMember]
        public string Marker { get; set; }

        /// <summary>
        ///     백업시작가능성부울값(백업시작가능이면 true)
        /// </summary>
        [DataMember]
        public bool IsAllowed { get; set; }

        /// <summary>
        ///     백업시작가능성에 대한 보충설명말
        /// </summary>
        [DataMember]
        public string Message { get; set; }
    }
}
