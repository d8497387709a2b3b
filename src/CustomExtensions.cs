/*
 * Small helpers: null-checked delegate calls, iteration, membership tests, casts, sprite creation,
 * ordering by a less-than test, and random picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CustomExtensions
{
    public static void Call(this Action action)
    {
        if (action != null) action();
    }

    public static void Call<T>(this Action<T> action, T arg)
    {
        if (action != null) action(arg);
    }

    public static void Do<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items) action(item);
    }

    public static bool In<T>(this T value, params T[] values)
    {
        return values.Contains(value);
    }

    public static RectTransform AsRT(this Transform transform)
    {
        // Gives null when the transform is not a RectTransform.
        return transform as RectTransform;
    }

    public static Sprite ToSprite(this Texture2D texture, Vector2 pivot)
    {
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), pivot);
    }

    public static IEnumerable<T> SortBy<T>(this IEnumerable<T> items, Func<T, T, bool> less)
    {
        // Turns the less-than test into a comparer: a<b gives -1, b<a gives 1, and anything else
        // counts as equal; OrderBy is stable, so equal items keep their input order.
        return items.OrderBy(a => a, Comparer<T>.Create((a, b) => less(a, b) ? -1 : less(b, a) ? 1 : 0));
    }

    public static T RandomElement<T>(this IEnumerable<T> items)
    {
        var list = items.ToList();
        // The integer Range excludes its upper bound, so the index runs from 0 to Count-1; an
        // empty sequence gives default.
        return list.Count == 0 ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
    }
}
