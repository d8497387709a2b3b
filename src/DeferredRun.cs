/*
 * Runs actions after a delay, when a condition holds, or on the next frame, as coroutines on one
 * shared component.
 */
using System;
using System.Collections;
using UnityEngine;

public class DeferredRun : SingleScript<DeferredRun>
{
    public static new DeferredRun I
    {
        get
        {
            var runner = SingleScript<DeferredRun>.I;
            return runner != null ? runner : new GameObject("DeferredRun").AddComponent<DeferredRun>();
        }
    }

    public static Coroutine Run(float seconds, Action action)
    {
        return I.StartCoroutine(WaitAndRun(seconds, action));
    }

    public static Coroutine Run(Func<bool> condition, Action action)
    {
        return I.StartCoroutine(RunWhen(condition, action));
    }

    public static Coroutine RunNextFrame(Action action)
    {
        return I.StartCoroutine(NextFrame(action));
    }

    /// <summary>
    /// Returns the enumerator because StopCoroutine needs that same instance to stop the run.
    /// </summary>
    public static IEnumerator GetRun(float seconds, Action action)
    {
        var run = WaitAndRun(seconds, action);
        I.StartCoroutine(run);
        return run;
    }

    public static void StopTheRun(IEnumerator run)
    {
        I.StopCoroutine(run);
    }

    static IEnumerator WaitAndRun(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    static IEnumerator RunWhen(Func<bool> condition, Action action)
    {
        // The first check runs inside StartCoroutine, so a condition already true runs the action
        // at once; after that it is checked once per frame.
        while (!condition())
            yield return null;
        action();
    }

    static IEnumerator NextFrame(Action action)
    {
        // Waits one frame before running the action.
        yield return null;
        action();
    }
}
