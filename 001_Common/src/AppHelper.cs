/*
 * Returns the folder that holds the running assembly's file, taken from its Location path.
 */
using System.Reflection;
using System.IO;
using System.Security.Principal;

public class AppHelper : Singleton<AppHelper>
{
    public string GetAppPath()
    {
        return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }
}
