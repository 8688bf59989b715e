/*
 * Describes one destination kind and creates its configuration object, its job destination info
 * object, or their types. It first looks for the class in this library. If the class is not there,
 * it loads the kind's own assembly file from the root path or from its "bin" subfolder. A kind not
 * marked installed yields null from every create or type method, and any load failure is rethrown
 * as InvalidOperationException.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.Provider.Meta
{
    public class DestinationMetaData
    {
        public bool IsInstalled { get; internal set; }

        internal string DestinationPath { get; set; }
        internal string AssemblyFileName { get; set; }

        public short MetaDataId { get; internal set; }

        public string ConfigurationKey { get; internal set; }
        internal string ConfigurationClassName { get; set; }
        internal string JobDestinationInfoClassName { get; set; }
        
        /// <summary>
        /// Cache for RootPath, kept per instance.
        /// </summary>
        private string _rootPath;

        /// <summary>
        /// Paths are tried in the order given, and the lazy query stops at the first file that
        /// exists. For example, it checks base\X.dll and then base\bin\X.dll. If neither exists,
        /// the FileNotFoundException lists every directory that was searched.
        /// </summary>
        private static string TryFind(string fileName, params string[] paths)
        {
            var names = paths.Select(path => Path.Combine(path, fileName));
            foreach (var name in names.Where(File.Exists)) {
                return name;
            }

            throw new FileNotFoundException($"{fileName} at {string.Join(",", paths)}");
        }

        /// <summary>
        /// Any failure, such as a missing file, an unknown class or a failed cast, is wrapped with
        /// the original as its inner exception.
        /// </summary>
        public IConfiguration CreateConfiguration()
        {
            if (!IsInstalled)
            {
                return null;
            }

            try
            {
                // In this build every destination is compiled into the library itself.
                var joined = JoinedType(ConfigurationClassName);
                if (joined != null)
                    return (IConfiguration)Activator.CreateInstance(joined);
                // CreateInstanceFrom loads the assembly from the found path and returns a handle.
                // Unwrap produces the actual object.
                return (IConfiguration)Activator.CreateInstanceFrom(
                        TryFind(AssemblyFileName, RootPath, Path.Combine(RootPath, "bin")),
                        ConfigurationClassName)
                    .Unwrap();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Cannot instantiate the configuration", ex);
            }
        }

        /// <summary>
        /// Uses the same lookup order and error wrapping as CreateConfiguration, applied to the job
        /// info class name.
        /// </summary>
        public IJobDestinationInfo CreateJobDestinationInfo()
        {
            if (!IsInstalled)
            {
                return null;
            }

            try
            {
                var joined = JoinedType(JobDestinationInfoClassName);
                if (joined != null)
                    return (IJobDestinationInfo)Activator.CreateInstance(joined);
                return (IJobDestinationInfo)Activator.CreateInstanceFrom(
                        TryFind(AssemblyFileName, RootPath, Path.Combine(RootPath, "bin")),
                        JobDestinationInfoClassName)
                    .Unwrap();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Cannot instantiate the job destination information", ex);
            }
        }

        public Type GetConfigurationType()
        {
            return GetType(ConfigurationClassName);
        }

        public Type GetJobDestinationInfoType()
        {
            return GetType(JobDestinationInfoClassName);
        }

        /// <summary>
        /// Returns null for a kind that is not installed. It also returns null when the assembly
        /// loads but has no type with that name, because Assembly.GetType(string) does not throw in
        /// that case.
        /// </summary>
        private Type GetType(string typeName)
        {
            if (!IsInstalled)
            {
                return null;
            }

            var joined = JoinedType(typeName);
            if (joined != null)
                return joined;

            try
            {
                // This looks in RootPath and then in "bin", like the Create methods.
                var assembly = Assembly.LoadFile(TryFind(AssemblyFileName, RootPath, Path.Combine(RootPath, "bin")));

                return assembly.GetType(typeName);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to load type", ex);
            }
        }

        /// <summary>
        /// The class when it is compiled into the same assembly as this one (the parts joined into
        /// one library), else null and the destination's own assembly file is used.
        /// </summary>
        private static Type JoinedType(string typeName)
        {
            // With throwOnError set to false, an unknown name yields null instead of an exception,
            // and that null sends callers on to the file-based load.
            return string.IsNullOrEmpty(typeName) ? null : typeof(DestinationMetaData).Assembly.GetType(typeName, false);
        }

        /// <summary>
        /// Combines the application base directory with DestinationPath. With an empty
        /// DestinationPath, as every factory entry uses, the result is the base directory itself.
        /// </summary>
        protected string RootPath
        {
            get
            {
                if (string.IsNullOrEmpty(_rootPath))
                {
                    _rootPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DestinationPath);
                }

                return _rootPath;
            }
        }
    }
}
