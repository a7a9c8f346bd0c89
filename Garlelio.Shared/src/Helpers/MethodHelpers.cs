namespace Garlelio.Shared.Helpers;

public static class MethodHelpers
{
    /// <summary>
    /// For executing a method with the ability to return a default value should an exception occur!
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="func"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static T? PerformMethodSafe<T>(Func<T> func, T? defaultValue = default)
    {
        try
        {
            return func();
        }
        catch
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// For starting an asynchronous method, having the ability to return a default value should an exception occur while starting it!
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="func"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static Task<T?> PerformMethodSafeAsync<T>(Func<Task<T?>> func, T? defaultValue = default)
    {
        try
        {
            return func();
        }
        catch
        {
            return Task.FromResult(defaultValue)!;
        }
    }
}
