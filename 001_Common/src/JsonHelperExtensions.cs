/// <summary>
/// Returns value unchanged when it already is a T; otherwise it round-trips the value through JSON
/// via JsonHelper and yields default(T) instead of throwing on failure.
/// </summary>
public static class JsonHelperExtensions
{
    public static T ToSafeConvert<T>(this object value)
    {
        if (value is T variable)
        {
            return variable;
        }

        string jsonResponse = Singleton<JsonHelper>.Instance.SerializeObject(value);
        return Singleton<JsonHelper>.Instance.DeserizalizeObject<T>(jsonResponse);
    }
}
