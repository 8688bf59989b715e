using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Net.Tortevik.BackupCore.XSerialization;
using NLog;

namespace Tortevik.Net.DorneDex.Service.State
{
    /// <summary>
    /// Keeps one state object of the service and its XML file. StateObject is null until a state was
    /// saved once. EditState hands the current object (or null) to the editor, keeps and saves what
    /// the editor returns, and raises StateChanged once for each property whose value changed.
    /// </summary>
    public class StateManager<T> where T : BaseState
    {
        private readonly object _syncRoot = new object();
        private readonly string _filePath;
        private volatile T _stateObject;
        private bool _isLoaded;

        public StateManager(string filePath)
        {
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        }

        public string FilePath => _filePath;

        public event PropertyChangedEventHandler StateChanged;

        public T StateObject
        {
            get
            {
                if (!_isLoaded)
                {
                    lock (_syncRoot)
                    {
                        if (!_isLoaded)
                        {
                            _stateObject = Load();
                            // The flag is set even when Load gives null (missing or damaged file),
                            // so the load is never retried.
                            _isLoaded = true;
                        }
                    }
                }
                return _stateObject;
            }
        }

        public T EditState(Func<T, T> edit)
        {
            if (edit == null) throw new ArgumentNullException(nameof(edit));

            var changed = new List<string>();
            T result;
            lock (_syncRoot)
            {
                // Monitor locks are reentrant, so the lock taken inside StateObject does not
                // deadlock here.
                var current = StateObject;
                var before = Snapshot(current);
                // Names raised during the edit count even when the text snapshots match, for
                // example a property whose getter throws or whose text form stays the same.
                PropertyChangedEventHandler collect = (sender, args) => changed.Add(args.PropertyName);
                if (current != null) current.PropertyChanged += collect;
                try
                {
                    result = edit(current);
                }
                finally
                {
                    if (current != null) current.PropertyChanged -= collect;
                }

                // Comparing snapshots catches a newly returned object and properties that raise no
                // event. Against null, every property of the other object counts as changed.
                var after = Snapshot(result);
                foreach (var name in before.Keys.Union(after.Keys))
                {
                    before.TryGetValue(name, out var a);
                    after.TryGetValue(name, out var b);
                    if (!string.Equals(a, b, StringComparison.Ordinal) && !changed.Contains(name))
                        changed.Add(name);
                }

                _stateObject = result;
                // The memory copy is set before Save. If the save throws, memory is ahead of the
                // file and no events are raised.
                Save(result);
            }

            // Events fire after the lock is released, so handlers do not block other editors.
            // Distinct removes names collected twice.
            foreach (var name in changed.Distinct())
                StateChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return result;
        }

        private T Load()
        {
            try
            {
                if (!File.Exists(_filePath)) return null;
                using (var serializer = new XdSerializer(true))
                using (var reader = XmlReader.Create(_filePath))
                {
                    return serializer.ReadXml<T>(reader);
                }
            }
            catch (Exception ex)
            {
                // A damaged file counts as no state; the next edit writes it anew.
                Log.Error(ex, "{0}. Failed to load the state. Path: \"{1}\".", nameof(Load), _filePath);
                return null;
            }
        }

        private void Save(T state)
        {
            var folder = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            // A null state deletes the file, so the next load sees no state.
            if (state == null)
            {
                if (File.Exists(_filePath)) File.Delete(_filePath);
                return;
            }

            // Writing to a .tmp file first keeps a half-written file from replacing the old one.
            // Between the Delete and the Move below, no file exists.
            var tempPath = _filePath + ".tmp";
            using (var serializer = new XdSerializer(true))
            using (var writer = XmlWriter.Create(tempPath, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                serializer.WriteXml(writer, state);
            }
            if (File.Exists(_filePath)) File.Delete(_filePath);
            // File.Move fails when the target exists, which is why the old file is deleted first.
            File.Move(tempPath, _filePath);
        }

        private static Dictionary<string, string> Snapshot(T state)
        {
            var values = new Dictionary<string, string>();
            if (state == null) return values;
            foreach (var property in state.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped. A getter that throws is left out of the snapshot.
                if (!property.CanRead || property.GetIndexParameters().Length > 0) continue;
                try
                {
                    // Invariant culture keeps numbers and dates comparable whatever the current
                    // culture. A null value gives "", so null and empty text count as equal.
                    values[property.Name] = Convert.ToString(property.GetValue(state), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
            }
            return values;
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
