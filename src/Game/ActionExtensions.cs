/*
 * Four overloads, for zero to three arguments, share one pattern. Each returns at once on a null
 * delegate, then walks the invocation list in subscription order. Every handler is called inside
 * its own try, and anything it throws goes to Unity's error log. The invocation list is taken once
 * before the loop, so handlers that subscribe or unsubscribe during the call do not change who is
 * called this time.
 */
using System;

/// <summary>
/// Invokes delegates that may be null. Each subscriber runs even when an earlier one throws;
/// the exception is logged instead of stopping the rest.
/// </summary>
public static class ActionExtensions
{
    public static void SafeInvoke(this Action action)
    {
        if (action == null)
        {
            return;
        }

        // Every entry of a delegate's invocation list has the delegate's own type, so the cast in
        // the foreach holds.
        foreach (Action handler in action.GetInvocationList())
        {
            try
            {
                handler();
            }
            catch (Exception exception)
            {
                // The exception is only logged and not rethrown, so the caller never learns that a
                // handler failed.
                UnityEngine.Debug.LogError(exception);
            }
        }
    }

    public static void SafeInvoke<T>(this Action<T> action, T arg)
    {
        if (action == null)
        {
            return;
        }

        foreach (Action<T> handler in action.GetInvocationList())
        {
            try
            {
                handler(arg);
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogError(exception);
            }
        }
    }

    public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
    {
        if (action == null)
        {
            return;
        }

        foreach (Action<T1, T2> handler in action.GetInvocationList())
        {
            try
            {
                handler(arg1, arg2);
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogError(exception);
            }
        }
    }

    public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
    {
        if (action == null)
        {
            return;
        }

        foreach (Action<T1, T2, T3> handler in action.GetInvocationList())
        {
            try
            {
                handler(arg1, arg2, arg3);
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogError(exception);
            }
        }
    }
}
