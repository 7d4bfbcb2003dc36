/*
 * Converts between objects and JSON text with Newtonsoft.Json, ignores reference loops, and
 * returns default values instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using LannoBex.Common.Helper;

public class JsonHelper : Singleton<JsonHelper>
{
    public T DeserizalizeObject<T>(object obj)
    {
        try
        {
            // Convert.ToString turns the input into a string first, so JSON text passed as an
            // object works; any parse error returns default(T).
            return JsonConvert.DeserializeObject<T>(Convert.ToString(obj), new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
        }
        catch
        {
            return default(T);
        }
    }
    public string SerializeObject(object obj, bool isCamelCase = false)
    {
        try
        {
            if (isCamelCase)
            {
                // Camel case renames properties, for example UserName to userName; the output is
                // indented in both branches.
                return JsonConvert.SerializeObject(obj, Formatting.Indented, new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                });
            }

            return JsonConvert.SerializeObject(obj, Formatting.Indented, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            });
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError($"JsonHelper SerializeObject error {ex.Message}");
            // Serialization errors are logged and reported as null.
            return null;
        }
    }
}
