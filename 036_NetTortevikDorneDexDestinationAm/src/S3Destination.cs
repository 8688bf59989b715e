/*
 * Represents an S3 storage destination. It names itself according to whether its configuration is
 * an Amazon S3 or an S3-compatible one, and it creates the S3 connection, file handler and test
 * objects bound to itself.
 */
using System;
using JetBrains.Annotations;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.PRINORA.Defs.Destination.S3Compatible;
using Net.Tortevik.PRINORA.Defs.Lic;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;
using Resources = Net.Tortevik.DorneDex.Client.Resources;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl {
    public class S3Destination : DestinationBase {
        public S3Destination(IConfiguration configuration) : base(configuration) {
        }

        public override string Name {
            get {
                // Any configuration other than the two S3 kinds, including null, throws.
                switch (Configuration) {
                    case S3Configuration _:
                        return GetDestinationName(DestinationType.AmazonS3);

                    case S3CompatibleConfiguration configuration:
                        return GetDestinationName(DestinationType.S3Compatible, presetType: configuration.PresetType);

                    default:
                        throw new InvalidOperationException($"The configuration type is not supported: \"{Configuration?.GetType()}\".");
                }
            }
        }


        [NotNull]
        public static string GetDestinationName(DestinationType destinationType, S3PresetType? presetType = null) {
            string result;
            switch (destinationType) {
                case DestinationType.AmazonS3:
                    result = Resources.Data.Strings.Wc_AmazonS3ServiceName;
                    break;
                case DestinationType.S3Compatible:

                    // An S3-compatible name needs a preset, and the resource key is built from it,
                    // so a preset Foo looks up Ui_Enum_S3PresetType_Foo.
                    var s3PresetTypeName = presetType != null
                        ? Resources.Data.Strings.ResourceManager.GetString($"Ui_Enum_{nameof(S3PresetType)}_{presetType}")
                        : throw new ArgumentNullException(nameof(presetType), $"\"{nameof(presetType)}\" argument must be specified for \"{destinationType}\" destination type.");

                    // A missing or empty resource leaves the base name alone; otherwise the result
                    // is the base name, a dash and the preset name.
                    result = string.IsNullOrEmpty(s3PresetTypeName)
                        ? Resources.Data.Strings.Wc_S3CompatibleDestintionName
                        : Resources.Data.Strings.Wc_S3CompatibleDestintionName + " - " + s3PresetTypeName;

                    break;
                default:
                    throw new InvalidOperationException($"Destination type is not supported: \"{destinationType}\".");
            }

            return result;
        }


        /// <summary>
        /// Each factory passes this destination, so the created object reads the configuration and
        /// the other parts through it.
        /// </summary>
        protected override IConnection DoCreateConnection() {
            return new S3Connection(this);
        }


        protected override IFileHandler DoCreateFileHandler() {
            return new S3FileHandler(this);
        }


        protected override ITest DoCreateTest() {
            return new S3Test(this);
        }
    }
}
