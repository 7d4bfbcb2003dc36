using System.Diagnostics;
using System;
using System.Management;
using System.Security.Principal;

/// <summary>
/// This is the SystemHelper class
/// </summary>
public class SystemHelper : Singleton<SystemHelper>
{
    /// <summary>
    /// This method is used to run
    /// </summary>
    /// <param name="file"></param>
    /// <param name="workingDir"></param>
    /// <returns></returns>
    public (bool IsOk, string Message) Run(string file, string workingDir = "")
    {
        // Every branch reports failure as (false, exception message) instead of throwing, so
        // callers must check IsOk.
        try
        {
            var process = new Process();
            // The keys "cmda", "cmd", "regedit" and "regedita" are matched exactly and
            // case-sensitively; any other value is handed to the shell as a file, URL or command.
            if (file == "cmda")
            {
                var psi = new ProcessStartInfo();
                psi.FileName = "cmd.exe";
                psi.Arguments = "";
                // The "runas" verb takes effect only through shell execution, which is the .NET
                // Framework default for a new ProcessStartInfo.
                psi.Verb = "runas";
                process.StartInfo = psi;
                process.Start();
            }
            else if (file == "cmd")
            {
                var psi = new ProcessStartInfo();
                psi.FileName = "cmd.exe";
                psi.Arguments = "";
                process.StartInfo = psi;
                process.Start();
            }
            else if (file == "regedit")
            {
                // Setting __COMPAT_LAYER=RUNASINVOKER in a child cmd makes regedit start at the
                // caller's level instead of asking to elevate.
                var cmd = new ProcessStartInfo
                {
                    Arguments = @"cmd /min /C ""set __COMPAT_LAYER=RUNASINVOKER && start"" regedit.exe",
                    WindowStyle = ProcessWindowStyle.Normal,
                    CreateNoWindow = false,
                    FileName = @"cmd.exe",
                    UseShellExecute = false
                };
                // This branch starts its own ProcessStartInfo, so the unused "process" above is
                // never started here.
                Process.Start(cmd);
            }
            else if (file == "regedita")
            {
                var psi = new ProcessStartInfo();
                psi.FileName = "regedit.exe";
                psi.Arguments = "";
                process.StartInfo = psi;
                process.Start();
            }
            else
            {
                // The file is started through "process", so it runs in workingDir when one is given.
                process.StartInfo.UseShellExecute = true;
                if (!workingDir.IsNullOrEmpty()) process.StartInfo.WorkingDirectory = workingDir;
                process.StartInfo.FileName = file;
                process.Start();
            }

            return (true, string.Empty);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// This method is used to run cmd command
    /// </summary>
    /// <param name="command"></param>
    /// <param name="showWindow"></param>
    /// <param name="waitForExit"></param>
    /// <returns></returns>
    public (bool IsOk, string Message) RunDOScmd(string command, bool showWindow, bool waitForExit)
    {
        try
        {
            // The command text is appended after "/c" as is, so quoting is up to the caller.
            var processStartInfo = new ProcessStartInfo("cmd", "/c " + command);
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.UseShellExecute = false;
            // Standard output is redirected; when waiting it is read to the end first, so a command
            // that writes more than the pipe buffer does not block.
            processStartInfo.CreateNoWindow = !showWindow;
            var process = new Process();
            process.StartInfo = processStartInfo;
            process.Start();
            if (waitForExit)
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }

            return (true, string.Empty);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// This method is used to run cmd command external
    /// </summary>
    /// <param name="command"></param>
    /// <returns></returns>
    public (bool IsOk, string Message) RunDosCmdExternal(string command)
    {
        try
        {
            // "/C" closes the console once the command finishes.
            var cmd = new ProcessStartInfo
            {
                Arguments = "/C " + command,
                WindowStyle = ProcessWindowStyle.Normal,
                CreateNoWindow = false,
                FileName = @"cmd.exe",
                UseShellExecute = false
            };
            Process.Start(cmd);

            return (true, string.Empty);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }
    /// <summary>
    /// This method is used to run cmd command external and keep the window open
    /// </summary>
    /// <param name="command"></param>
    /// <returns></returns>
    public (bool IsOk, string Message) RunDosCmdExternalWait(string command)
    {
        try
        {
            var cmd = new ProcessStartInfo
            {
                Arguments = "/k " + command,
                WindowStyle = ProcessWindowStyle.Normal,
                CreateNoWindow = false,
                FileName = @"cmd.exe",
                UseShellExecute = false
            };
            Process.Start(cmd);

            return (true, string.Empty);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// This method is used to run cmd command and get output
    /// </summary>
    /// <param name="cmd"></param>
    /// <returns></returns>
    public (bool IsOk, string Message) RunDOScmdOutput(string cmd)
    {
        try
        {
            var startInfo = new ProcessStartInfo("cmd", "/c " + cmd);
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            var process = new Process { StartInfo = startInfo };

            process.Start();
            // ReadToEnd blocks until the command closes its output, which usually means until it
            // exits.
            string result = process.StandardOutput.ReadToEnd();
            // A command that succeeds but prints nothing is also reported as a failure.
            if (result.IsNullOrEmpty())
            {
                return (false, "Invalid command or parameter");
            }

            return (true, result);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }
    /// <summary>
    /// This method is used to run open dos folder
    /// </summary>
    /// <param name="folder"></param>
    /// <returns></returns>
    public (bool IsOk, string Message) RunOpenDOSFolder(string folder)
    {
        try
        {
            // The folder is wrapped in quotes so paths with spaces work, and "/d" also switches to
            // a folder on another drive.
            var cmd = $@"cd /d ""{folder}""";

            var processStartInfo = new ProcessStartInfo("cmd", "/k " + cmd);
            var process = new Process();

            processStartInfo.UseShellExecute = true;
            process.StartInfo = processStartInfo;

            process.Start();
            return (true, string.Empty);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// This method is used to check whether is administrator
    /// </summary>
    /// <returns></returns>
    public bool IsAdministrator()
    {
        // Returns true only while the token is elevated; a non-elevated administrator account
        // gives false.
        using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
        {
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }

    /// <summary>
    /// This method is used to kill process and its children
    /// </summary>
    /// <param name="pid"></param>
    /// <returns></returns>
    public bool KillProcessAndChildren(int pid)
    {
        // Pid 0 is refused because ParentProcessID=0 would match unrelated system processes.
        if (pid == 0)
        {
            return false;
        }
        using ManagementObjectSearcher searcher = new ManagementObjectSearcher
                ("Select * From Win32_Process Where ParentProcessID=" + pid);
        using ManagementObjectCollection moc = searcher.Get();
        // Children are killed first, depth-first, so none are left orphaned after their parent
        // dies.
        foreach (ManagementObject mo in moc)
        {
            using (mo) KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));
        }
        try
        {
            Process proc = Process.GetProcessById(pid);
            proc.Kill();
        }
        catch (ArgumentException)
        {
        }
        // The process has exited meanwhile, or it may not be ended; the rest go on.
        catch (InvalidOperationException)
        {
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
        return true;
    }
    /// <summary>
    /// This method is used to perform garbage collection
    /// </summary>
    public void GarbageCollection()
    {
        GC.Collect();
        // The second Collect reclaims objects whose finalizers ran during the wait.
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }
}
