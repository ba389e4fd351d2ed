/*
 * Static helpers that turn arrays or lists into UI menu or dropdown option lists, copy clamped
 * slices, and compare arrays as multisets. Labels come from each element's ToString, optionally
 * placed into a string.Format pattern where the element fills {0}.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ObjectUtils
{
    /// <summary>
    /// Returns an empty array for null or empty input. A null element becomes an option with a null
    /// label rather than an error; for example, format "Lv {0}" with [3, null] gives the labels "Lv
    /// 3" and null.
    /// </summary>
    public static component.MenuOption[] menuOptionsFactory<T>(T[] source, string format = null)
    {
        if (source == null || source.Length == 0)
        {
            return new component.MenuOption[0];
        }
        var menus = new component.MenuOption[source.Length];
        for (int i = 0; i < source.Length; ++i)
        {
            string label = null;
            if (source[i] != null)
            {
                label = format != null ? string.Format(format, source[i].ToString()) : source[i].ToString();
            }
            menus[i] = new component.MenuOption(label, null, true);
        }
        return menus;
    }

    public static component.MenuOption[] menuOptionsFactory<T>(List<T> source, string format = null)
    {
        if (source == null || source.Count == 0)
        {
            return new component.MenuOption[0];
        }
        var menus = new component.MenuOption[source.Count];
        for (int i = 0; i < source.Count; ++i)
        {
            string label = null;
            if (source[i] != null)
            {
                label = format != null ? string.Format(format, source[i].ToString()) : source[i].ToString();
            }
            menus[i] = new component.MenuOption(label, null, true);
        }
        return menus;
    }




    /// <summary>
    /// 由数组生成option
    /// </summary>
    /// <param name="source"></param>
    /// <param name="format"></param>
    /// <returns></returns>
    public static List<Dropdown.OptionData> optionDatasFactory<T>(T[] source, string format = null)
    {
        if (source == null || source.Length == 0)
        {
            return new List<Dropdown.OptionData>();
        }
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        for (int i = 0; i < source.Length; ++i)
        {
            // Each element's ToString is called directly, so every element must be non-null here.
            var label = format != null ? string.Format(format, source[i].ToString()) : source[i].ToString();
            options.Add(new Dropdown.OptionData(label));
        }
        return options;
    }

    public static List<Dropdown.OptionData> optionDatasFactory<T>(List<T> source, string format = null)
    {
        if (source == null || source.Count == 0)
        {
            return new List<Dropdown.OptionData>();
        }
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        for (int i = 0; i < source.Count; ++i)
        {
            string label = format != null ? string.Format(format, source[i].ToString()) : source[i].ToString();
            options.Add(new Dropdown.OptionData(label));
        }
        return options;
    }

    /// <summary>
    /// 从list set的指定位置截取count个返回
    /// 当start小于0时，默认start为0；当start大于source.count-1时，默认start为source.count-1
    /// 当count小于0时，默认count为source.Count - start;当count大于source.Count - start时，默认！count为source.Count - start
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="source"></param>
    /// <param name="start"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public static List<object> subList<T>(List<T> source, int start = 0, int count = 0)
    {
        // Returns a new List<object>, so value-type elements are boxed; the source list is not
        // modified.
        var subset = new List<object>();
        if (source == null || source.Count == 0)
        {
            return subset;
        }
        // start is clamped into [0, Count-1], so a start past the end still yields the last
        // element: with 5 items and start 7, start becomes 4 and one item is returned.
        if (start < 0)
        {
            start = 0;
        }
        else if (start > source.Count - 1)
        {
            start = source.Count - 1;
        }
        // A count of zero (the default) or below means everything from start to the end, and a
        // larger count is cut to what remains; for example, 5 items with start 2 and count 10 give
        // 3 items.
        if (count <= 0)
        {
            count = source.Count - start;
        }
        else if (count > source.Count - start)
        {
            count = source.Count - start;
        }
        int end = start + count;
        for (int i = start; i < end; i++)
        {
            if (subset.Count >= count)
            {
                break;
            }
            subset.Add(source[i]);
        }
        return subset;
    }

    /// <summary>
    /// 从array的指定位置截取count个返回
    /// 当start小于0时，默认start为0；当start大于source.count-1时，默认start为source.count-1
    /// 当count小于0时，默认count为source.Count - start;当count大于source.Count - start时，默认！count为source.Count - start
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="source"></param>
    /// <param name="start"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public static List<T> subList<T>(T[] source, int start = 0, int count = 0)
    {
        // Mirrors the list overload but keeps the element type, and the same clamping applies; for
        // example, an array of 4 with start -1 and count 2 gives elements 0 and 1.
        var subset = new List<T>();
        if (source == null || source.Length == 0)
        {
            return subset;
        }
        if (start < 0)
        {
            start = 0;
        }
        else if (start > source.Length - 1)
        {
            start = source.Length - 1;
        }
        if (count <= 0)
        {
            count = source.Length - start;
        }
        else if (count > source.Length - start)
        {
            count = source.Length - start;
        }
        int end = start + count;
        for (int i = start; i < end; i++)
        {
            if (subset.Count >= count)
            {
                break;
            }
            subset.Add(source[i]);
        }
        return subset;
    }

    /// <summary>
    /// 判断两个数组是否具有相同的元素
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="target"></param>
    /// <param name="source"></param>
    /// <returns></returns>
    public static bool hasSameElement<T>(T[] target, T[] source)
    {
        // Both arrays must be non-null. Equal lengths are required, and then each source element
        // removes one matching copy from a copy of target, so duplicates must occur equally often:
        // [1,1,2] vs [1,2,2] fails on the second 2.
        var lenT = target.Length;
        var lenC = source.Length;
        if (lenT != lenC)
        {
            return false;
        }
        List<T> cache = new List<T>();
        for (int i = 0; i < lenT; i++)
        {
            cache.Add(target[i]);
        }
        for (int i = 0; i < lenC; i++)
        {
            // IndexOf uses the element type's default equality, so reference types compare with
            // their Equals override or by reference.
            int index = cache.IndexOf(source[i]);
            if (index == -1)
            {
                return false;
            }
            cache.RemoveAt(index);
        }
        return cache.Count == 0;
    }

    /// <summary>
    /// 判断target数组是否包含了source数组的全部元素
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="target"></param>
    /// <param name="source"></param>
    /// <returns></returns>
    public static bool hasSameElement2<T>(T[] target, T[] source)
    {
        if (target == null && source != null && source.Length > 0)
        {
            return false;
        }
        var lenT = target.Length;
        var lenC = source.Length;
        // A shorter target cannot hold every source element counted with duplicates, so the check
        // fails early.
        if (lenT < lenC)
        {
            return false;
        }
        List<T> cache = new List<T>();
        for (int i = 0; i < lenT; i++)
        {
            cache.Add(target[i]);
        }
        // Each match removes one copy, so target must hold every source element at least as often
        // as it appears; for example, [1,2,2,3] contains [2,2] but not [3,3].
        for (int i = 0; i < lenC; i++)
        {
            int index = cache.IndexOf(source[i]);
            if (index == -1)
            {
                return false;
            }
            cache.RemoveAt(index);
        }
        return true;
    }
}
