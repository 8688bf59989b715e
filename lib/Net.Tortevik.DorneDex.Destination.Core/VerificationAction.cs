using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    public class VerificationAction : IVerificationAction
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor: files are verified and a mismatch
        /// is an error.
        /// </summary>
        public VerificationAction() : this(true, Severity.Error)
        {
        }

        public VerificationAction(bool verifyFile, Severity severity)
        {
            VerifyFile = verifyFile;
            Severity = severity;
        }

        [XmlAttribute("VerifyFile")]
        public bool VerifyFile { get; set; }

        /// <summary>
        /// Stored by the enum member's name, as XmlSerializer writes enums.
        /// </summary>
        [XmlAttribute("Severity")]
        public Severity Severity { get; set; }

        [XmlIgnore]
        public bool ErrorOnFileValidation => Severity == Severity.Error;

        public override string ToString()
        {
            return $"VerifyFile: {VerifyFile}; Severity: {Severity}";
        }
    }
}
