/*
 * Turns XML strings into objects and back through one lazily created XdSerializer, and rebuilds
 * destination settings and job destination info from stored XML. A DestinationFactory looks up the
 * metadata for a destination kind, either by its short id or by a "dst:" key found in the XML, and
 * that metadata supplies the concrete classes to create or read into. The protected-property flag
 * and prefix are kept on this object and passed on to the serializer whether it already exists or
 * is created later. Disposing the instance disposes the serializer if one was created.
 */
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using DorneDex.Destination.Provider.Meta;
using System;
using System.IO;
using System.Xml;

namespace DorneDex.Destination.Provider.Data
{
    public class XDataSerializer : IDisposable
    {
        /// <summary>
        /// Created on first use of Serializer. It is volatile so the unlocked null check in the
        /// getter sees a fully assigned instance.
        /// </summary>
        volatile XdSerializer _serializer;
        private string _defaultProtectedPrefix;
        private bool _encryptProtectedProperties;
        volatile DestinationFactory _destinationFactory;
        private const string TypeAttribyteName = "Type";
        /// <summary>
        /// One lock guards the lazy creation of both the serializer and the destination factory.
        /// </summary>
        private readonly object _syncRoot;

        [Obsolete("Use constructor with encryptProtectedProperties parameter")]
        public XDataSerializer()
            : this(true)
        {

        }


        /// <summary>
        /// The flag is stored before the static event is raised, so handlers already see it. The
        /// serializer does not exist yet, so a prefix or flag that a handler sets is applied when
        /// the serializer is first built.
        /// </summary>
        public XDataSerializer(bool encryptProtectedProperties)
        {
            _syncRoot = new object();
            EncryptProtectedProperties = encryptProtectedProperties;
            RaiseInitializeSerializer(this);
        }

        /// <summary>
        /// Raised from the constructor for every new instance, with that instance as sender.
        /// </summary>
        public static event EventHandler<EventArgs> InitializeSerializer;

        private static void RaiseInitializeSerializer(XDataSerializer sender)
        {
            if(InitializeSerializer != null)
                InitializeSerializer(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Uses a throwaway instance that is disposed once the value has been read.
        /// </summary>
        public static T LoadInstance<T>(string data, bool encryptProtectedProperties = true)
        {
            using (var xs = new XDataSerializer(encryptProtectedProperties))
            {
                return xs.Load<T>(data);
            }
        }

        /// <summary>
        /// Null or empty input yields default(T): null for a class, 0 for an int, and the XML is
        /// never parsed.
        /// </summary>
        public T Load<T>(string data)
        {
            if(string.IsNullOrEmpty(data))
                return default(T);
            using(StringReader sr = new StringReader(data))
            using (XmlReader reader = XmlReader.Create(sr))
            {
                return Serializer.ReadXml<T>(reader);
            }
        }

        /// <summary>
        /// Fills the caller's existing value instead of returning a new one. Unlike Load, it has no
        /// empty-string shortcut.
        /// </summary>
        public void LoadRef<T>(string data, ref T value)
        {
            using (StringReader sr = new StringReader(data))
            using (XmlReader reader = XmlReader.Create(sr))
            {
                Serializer.ReadXml(reader, ref value);
            }
        }

        public static string SerializeInstance<T>(T data, string root = null, bool encryptProtectedProperties = true)
        {
            using (var xs = new XDataSerializer(encryptProtectedProperties))
            {
                return xs.Serialize(data, root);
            }
        }

        /// <summary>
        /// The inner using disposes the XmlWriter before ToString is called, which flushes its
        /// buffered output into the StringWriter; reading earlier could return incomplete XML.
        /// </summary>
        public string Serialize<T>(T data, string root = null)
        {
            using (var sw = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(sw))
                {
                    Serializer.WriteXml(xmlWriter, data, root);
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// Double-checked locking builds the serializer once. The array-item handler is attached
        /// only at that moment. The CreatePropertyProtectors forwarding goes through a lambda that
        /// is evaluated at event time, so handlers added to this object afterwards still receive
        /// the event.
        /// </summary>
        internal XdSerializer Serializer
        {
            get
            {
                if (_serializer == null)
                {
                    lock (_syncRoot)
                    {
                        if (_serializer == null)
                        {
                            var ser = new XdSerializer(EncryptProtectedProperties) { DefaultProtectedPrefix = DefaultProtectedPrefix };
                            ser.GetArrayItemType += SerializerOnGetArrayItemType;
                            ser.CreatePropertyProtectors += (sender, args) => RaiseCreatePropertyProtectors(args);
                            _serializer = ser;
                        }
                    }
                }

                return _serializer;
            }
        }

        /// <summary>
        /// Sets the value locally and also pushes it into the serializer if it already exists.
        /// Otherwise the value is read when the serializer is created.
        /// </summary>
        public string DefaultProtectedPrefix
        {
            get { return _defaultProtectedPrefix; }
            set
            {
                _defaultProtectedPrefix = value;
                if (_serializer != null)
                {
                    _serializer.DefaultProtectedPrefix = _defaultProtectedPrefix;
                }
            }
        }

        /// <summary>
        /// Lets the serializer find the element type of an array item from its Type attribute. For
        /// example, Type="dst:FTP" maps to id 2, and the FTP configuration class becomes e.Result.
        /// Values without the "dst:" prefix leave e.Result unchanged. An unlisted "dst:" key makes
        /// the factory throw.
        /// </summary>
        void SerializerOnGetArrayItemType(object sender, ReaderEventArgs<Type> e)
        {
            var typeStr = e.Reader.GetAttribute(TypeAttribyteName, "http://www.tortevik.net/2012/XMLSchema");

            if (!string.IsNullOrEmpty(typeStr) && typeStr.StartsWith("dst:"))
            {
                var metaData = DestinationFactory.GetMetaData(typeStr);
                var type = metaData.GetConfigurationType();
                e.Result = type;
            }
        }

        public event EventHandler<CreatePropertyProtectorsEventArgs> CreatePropertyProtectors;

        private void RaiseCreatePropertyProtectors(CreatePropertyProtectorsEventArgs e)
        {
            if (CreatePropertyProtectors != null)
                CreatePropertyProtectors(this, e);
        }

        /// <summary>
        /// Same pattern as DefaultProtectedPrefix: the new value reaches an existing serializer at
        /// once, or a new one at construction.
        /// </summary>
        public bool EncryptProtectedProperties
        {
            get
            {
                return _encryptProtectedProperties;
            }
            set
            {
                _encryptProtectedProperties = value;
                if (_serializer != null)
                {
                    _serializer.EncryptProtectedProperties = _encryptProtectedProperties;
                }
            }
        }

        /// <summary>
        /// The id, name and version come from the arguments. Everything else comes from the
        /// configuration XML, and the access-info XML is then read into the object's AccessInfo.
        /// </summary>
        public IConfiguration ReadDestination(short destinationType, DestinationId destinationId, string destinationName, int destinationVersion, string configuration, string accessInfo)
        {
            var metaData = DestinationFactory.GetMetaData(destinationType);
            if (metaData == null)
                throw new InvalidOperationException(string.Format(Strings.Dst_DestinationMetaNotFoundError1, destinationType));
            IConfiguration destination = metaData.CreateConfiguration();
            destination.Id = destinationId;
            destination.Name = destinationName;
            destination.Version = destinationVersion;
            using (var sr = new StringReader(configuration))
            using (var reader = XmlReader.Create(sr))
            {
                Serializer.ReadXml(reader, ref destination);
            }
            using (var sr = new StringReader(accessInfo))
            using (var reader = XmlReader.Create(sr))
            {
                // A property cannot be passed by ref, so AccessInfo is copied to a local, read
                // into, and assigned back, in case the serializer replaced the instance.
                var accInfo = destination.AccessInfo;
                Serializer.ReadXml(reader, ref accInfo);
                destination.AccessInfo = accInfo;
            }
            return destination;
        }

        /// <summary>
        /// Creates the job destination info class for the given kind and reads the configuration
        /// XML into it.
        /// </summary>
        public IJobDestinationInfo LoadDestinationDataInfo(short destinationType, string configuration)
        {
            var metaData = DestinationFactory.GetMetaData(destinationType);
            if (metaData == null)
                throw new InvalidOperationException(string.Format(Strings.Dst_DestinationMetaNotFoundError1, destinationType));
            IJobDestinationInfo destInfo = metaData.CreateJobDestinationInfo();
            using (var sr = new StringReader(configuration))
            using (var reader = XmlReader.Create(sr))
            {
                Serializer.ReadXml(reader, ref destInfo); 
            }

            return destInfo;
        }

        /// <summary>
        /// Lazily created under the same lock as the serializer.
        /// </summary>
        public DestinationFactory DestinationFactory
        {
            get
            {
                if (_destinationFactory == null)
                {
                    lock (_syncRoot)
                    {
                        if (_destinationFactory == null)
                        {
                            _destinationFactory = new DestinationFactory();
                        }
                    }
                }
                return _destinationFactory;
            }
        }

        /// <summary>
        /// Only the serializer is disposed, and only if it was ever created.
        /// </summary>
        public void Dispose()
        {
            _serializer?.Dispose();
        }
    }
}
