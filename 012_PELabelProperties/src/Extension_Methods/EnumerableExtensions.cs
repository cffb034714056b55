/*
 * Reduces a sequence to the one value its items share, returning null when the sequence is empty
 * or the selector yields more than one distinct value. Three overloads cover plain value types,
 * nullable value types and reference types. Each checks arrays of zero or one item first, then
 * collects the distinct selected values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PE.LabelProperties.Extension_Methods;

public static class EnumerableExtensions
{
    public static T? GetDistinctValue<Q, T>(
        this IEnumerable<Q> list,
        Func<Q, T> getValue)
        where T : struct
    {
        // Arrays get a length check without enumeration, and a one-item array returns its selected
        // value directly, so the selector runs once. Other sequences are enumerated once by Any
        // and again below.
        var arrayList = list as Q[];
        if (arrayList != null)
        {
            if (arrayList.Length == 0)
                return null;

            if (arrayList.Length == 1)
                return getValue(arrayList[0]);
        }
        else if (!list.Any())
        {
            return null;
        }

        var uniqueResults = new HashSet<T>();
        foreach (var entity in list)
        {
            uniqueResults.Add(getValue(entity));
        }
        // For example, values 2, 2, 2 leave one entry and yield 2, while values 2 and 3 leave two
        // entries and yield null.
        return uniqueResults.Count != 1
                ? null
                : uniqueResults.First();
    }

    public static T? GetDistinctValue<Q, T>(
        this IEnumerable<Q> list,
        Func<Q, T?> getValue)
        where T : struct
    {
        var arrayList = list as Q[];
        if (arrayList != null)
        {
            if (arrayList.Length == 0)
                return null;

            if (arrayList.Length == 1)
                return getValue(arrayList[0]);
        }
        else if (!list.Any())
        {
            return null;
        }

        // Distinct keeps null as a value of its own, so all-null results give null, and a mix such
        // as null and 5 gives two entries and therefore null.
        var uniqueResults =
            list
                .Select(entity => getValue(entity))
                .Distinct()
                .ToArray();

        return uniqueResults.Length != 1
                ? null
                : uniqueResults.First();
    }

    public static T GetDistinctObject<Q, T>(
        this IEnumerable<Q> list,
        Func<Q, T> getValue)
        where T : class
    {
        Q[] arrayList = list as Q[];
        if (arrayList != null)
        {
            if (arrayList.Length == 0)
                return null;

            if (arrayList.Length == 1)
                return getValue(arrayList[0]);
        }
        else if (!list.Any())
        {
            return null;
        }

        // Distinct uses the type's default equality, so strings compare by content, while
        // reference types without an Equals override compare by reference.
        var uniqueResults =
            list
                .Select(entity => getValue(entity))
                .Distinct()
                .ToArray();

        return uniqueResults.Length != 1
                ? null
                : uniqueResults.First();
    }
}
