// Stand-in for the session types of Windows PowerShell (System.Management.Automation.Runspaces,
// System.Management.Automation.Remoting, Microsoft.PowerShell): only the members LannoBex calls.
using System;

namespace Microsoft.PowerShell
{
    /// <summary>
    /// Execution policy of a runspace. The stand-in runs no scripts from files, so the value is only kept.
    /// </summary>
    public enum ExecutionPolicy
    {
        Unrestricted = 0
    }
}

namespace System.Management.Automation.Remoting
{
    /// <summary>
    /// Options of a remote session, as New-PSSessionOption returns them. The stand-in has no options to set.
    /// </summary>
    public sealed class PSSessionOption
    {
        internal PSSessionOption()
        {
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    using Microsoft.PowerShell;

    /// <summary>
    /// How a remote session authenticates. Values as in Windows PowerShell.
    /// </summary>
    public enum AuthenticationMechanism
    {
        Default = 0,
        Basic = 1,
        Negotiate = 2
    }

    /// <summary>
    /// The state a runspace starts with.
    /// </summary>
    public class InitialSessionState
    {
        /// <summary>
        /// Kept only; the stand-in runs no script files.
        /// </summary>
        public ExecutionPolicy ExecutionPolicy { get; set; }

        /// <summary>
        /// Returns a new default state.
        /// </summary>
        public static InitialSessionState CreateDefault()
        {
            // Unlike PowerShell, whose CreateDefault state loads the built-in commands and
            // providers, this stub returns a state with nothing loaded.
            return new InitialSessionState();
        }
    }

    /// <summary>
    /// An open remote session to the Exchange server on this machine, as New-PSSession returns it.
    /// </summary>
    public class PSSession
    {
        internal string ComputerName;
        internal bool Opened = true;

        internal PSSession(string computerName)
        {
            ComputerName = computerName;
        }

        /// <summary>
        /// The session as PowerShell prints it.
        /// </summary>
        public override string ToString()
        {
            return "[PSSession]" + ComputerName;
        }
    }
}
