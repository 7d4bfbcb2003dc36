/*
 * Creates one T on the first read of Instance and returns that same object afterward.
 */
using System;

public class Singleton<T> where T : class, new()
{
    private static T instance;
    public static T Instance
    {
        get
        {
            if (instance == null)
                instance = Activator.CreateInstance<T>();

            return instance;
        }
    }
}
