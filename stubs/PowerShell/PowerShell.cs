// Stand-in for the pipeline types of Windows PowerShell (System.Management.Automation): PowerShell,
// PSObject, ErrorRecord, ScriptBlock and their collections, only the members LannoBex calls. Invoke runs
// the commands in ExchangeServer.cs against the data folder of the Exchange server on this machine.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    /// <summary>
    /// A pipeline of commands with its own runspace (imported commands, error stream).
    /// </summary>
    public class PowerShell : IDisposable
    {
        readonly ExchangeServer runspace = new ExchangeServer();
        bool disposed;

        /// <summary>
        /// The pipeline that AddCommand and AddParameter build.
        /// </summary>
        public PSCommand Commands { get; } = new PSCommand();

        /// <summary>
        /// Non-terminating errors of every Invoke on this instance. As in Windows PowerShell they are
        /// kept until cleared, so they pile up across Invoke calls.
        /// </summary>
        public PSDataStreams Streams { get; } = new PSDataStreams();

        /// <summary>
        /// Creates a PowerShell with its own runspace.
        /// </summary>
        public static PowerShell Create(InitialSessionState initialSessionState)
        {
            return new PowerShell();
        }

        /// <summary>
        /// Appends a command to the pipeline.
        /// </summary>
        public PowerShell AddCommand(string cmdlet)
        {
            Commands.Items.Add(new KeyValuePair<string, Dictionary<string, object>>(cmdlet, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)));
            return this;
        }

        /// <summary>
        /// Adds a parameter to the last command of the pipeline.
        /// </summary>
        public PowerShell AddParameter(string parameterName, object value)
        {
            if (Commands.Items.Count == 0)
            {
                throw new InvalidOperationException("A command is required to add a parameter. A command must be added to the PowerShell instance before adding a parameter.");
            }
            Commands.Items[Commands.Items.Count - 1].Value[parameterName] = value;
            return this;
        }

        /// <summary>
        /// Runs the pipeline. Terminating errors (and errors under -ErrorAction Stop) are thrown, other
        /// errors are added to Streams.Error.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(PowerShell));
            }
            return new Collection<PSObject>(runspace.Invoke(Commands.Items, Streams.Error));
        }

        /// <summary>
        /// Runs the pipeline and converts each output object to T.
        /// </summary>
        public Collection<T> Invoke<T>()
        {
            return new Collection<T>(Invoke().Select(x => x.BaseObject == null ? default(T) : (T)Convert.ChangeType(x.BaseObject, typeof(T))).ToList());
        }

        /// <summary>
        /// Ends the instance: a later Invoke throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }
    }

    /// <summary>
    /// The commands of a pipeline, each with its parameters.
    /// </summary>
    public class PSCommand
    {
        internal List<KeyValuePair<string, Dictionary<string, object>>> Items = new List<KeyValuePair<string, Dictionary<string, object>>>();

        /// <summary>
        /// Removes every command.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
        }
    }

    /// <summary>
    /// The output streams of a PowerShell besides its results.
    /// </summary>
    public class PSDataStreams
    {
        /// <summary>
        /// Non-terminating errors.
        /// </summary>
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();

        /// <summary>
        /// Removes the records of every stream.
        /// </summary>
        public void ClearStreams()
        {
            Error.Clear();
        }
    }

    /// <summary>
    /// A list of stream records.
    /// </summary>
    public class PSDataCollection<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();

        /// <summary>
        /// Number of records.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        internal void Add(T item)
        {
            items.Add(item);
        }

        /// <summary>
        /// Removes every record.
        /// </summary>
        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Enumerates the records.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// One error of a command.
    /// </summary>
    public class ErrorRecord
    {
        readonly string message;

        internal ErrorRecord(string message)
        {
            this.message = message;
        }

        /// <summary>
        /// The error message, as PowerShell prints it.
        /// </summary>
        public override string ToString()
        {
            return message;
        }
    }

    /// <summary>
    /// A command's output object: the object itself and its properties by name (case ignored).
    /// </summary>
    public class PSObject
    {
        /// <summary>
        /// The wrapped object.
        /// </summary>
        public object BaseObject { get; }

        /// <summary>
        /// The properties: the keys of a record, or the public properties of any other object.
        /// </summary>
        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; }

        /// <summary>
        /// Wraps an object; a record (dictionary) gives its keys as properties.
        /// </summary>
        public PSObject(object obj)
        {
            BaseObject = obj;
            var props = new Dictionary<string, PSPropertyInfo>(StringComparer.OrdinalIgnoreCase);
            if (obj is IDictionary<string, object> record)
            {
                foreach (var kv in record)
                {
                    props[kv.Key] = new PSPropertyInfo(kv.Value);
                }
            }
            else if (obj != null)
            {
                foreach (var p in obj.GetType().GetProperties().Where(x => x.GetIndexParameters().Length == 0))
                {
                    props[p.Name] = new PSPropertyInfo(p.GetValue(obj));
                }
            }
            Properties = new PSMemberInfoCollection<PSPropertyInfo>(props);
        }
    }

    /// <summary>
    /// Members of a PSObject by name.
    /// </summary>
    public class PSMemberInfoCollection<T> where T : class
    {
        readonly Dictionary<string, T> members;

        internal PSMemberInfoCollection(Dictionary<string, T> members)
        {
            this.members = members;
        }

        /// <summary>
        /// The member of that name, case ignored, or null.
        /// </summary>
        public T this[string name]
        {
            get { return members.TryGetValue(name, out var m) ? m : null; }
        }
    }

    /// <summary>
    /// One property of a PSObject.
    /// </summary>
    public class PSPropertyInfo
    {
        /// <summary>
        /// The property value.
        /// </summary>
        public object Value { get; }

        internal PSPropertyInfo(object value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// A script block: its text, run by the commands that take one (Where-Object, Invoke-Command).
    /// </summary>
    public class ScriptBlock
    {
        internal string Text;

        /// <summary>
        /// Makes a script block of the text.
        /// </summary>
        public static ScriptBlock Create(string script)
        {
            return new ScriptBlock { Text = script };
        }

        /// <summary>
        /// The script text.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// A terminating error: a command not found, a parameter not bound, or an error under -ErrorAction Stop.
    /// </summary>
    internal class RuntimeException : Exception
    {
        internal RuntimeException(string message) : base(message)
        {
        }
    }
}
