/*
 * Holds small helpers for Unix time and for random picks from lists; every random method takes the
 * caller's Random, so seeding and reuse stay with the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace Common;

public static class GeneralUtils
{
    public static int ToUnixTimeSeconds(DateTime date)
    {
        var epoch = new DateTime(1970, 1, 1, 0, 0, 0);
        // The cast truncates toward zero, so 90.9 seconds past the epoch gives 90; the Kind of
        // date is not consulted, so the caller supplies a UTC value, as the overload below does.
        return (int)(date.Subtract(epoch)).TotalSeconds;
    }

    public static int ToUnixTimeSeconds()
    {
        return ToUnixTimeSeconds(DateTime.UtcNow);
    }

    public static void Shuffle<T>(this List<T> list, Random rnd)
    {
        int n = list.Count;
        while (n > 1)
        {
            // Fisher–Yates in place: k is drawn from the first n slots and swapped into slot n-1,
            // fixing one slot per pass from the end; lists of zero or one item are left unchanged.
            int k = rnd.Next(0, n);
            n--;
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static T GetRandom<T>(this List<T> list, Random rnd)
    {
        // On an empty list Next(0, 0) returns 0 and the indexer throws
        // ArgumentOutOfRangeException.
        var random = rnd.Next(0, list.Count);
        return list[random];
    }
    
    public interface IWeightData
    {
        public int GetWeight();
    }
    
    public static T GetRandomByWeight<T>(this List<T> list, Random rnd) where T : IWeightData
    {
        var maxWeight = 0;
        list.ForEach(t => maxWeight += t.GetWeight());
        // The upper bound is exclusive, so the roll is in [0, total). With weights 2 and 3, a roll
        // of 0 or 1 picks the first item and 2 to 4 picks the second.
        var randomWeight = rnd.Next(0, maxWeight);
        var sum = 0;
        for (var i = 0; i < list.Count; i++)
        {
            sum += list[i].GetWeight();
            if (sum > randomWeight)
                return list[i];
        }

        // Reached when no running sum passes the roll, e.g. all weights zero: the roll is 0, a sum
        // of 0 is never greater, and the pick becomes uniform.
        return list.GetRandom(rnd);
    }
    
    public static T GetRandomByWeight<T>(this List<T> list, List<int> weights, Random rnd)
    {
        var maxWeight = 0;
        weights.ForEach(x => maxWeight += x);
        var randomWeight = rnd.Next(0, maxWeight);
        var sum = 0;
        // Weights pair with items by index and the loop stops at the shorter list; with two items
        // and weights 1, 1, 2 the total is 4, and rolls of 2 or 3 fall through to a uniform pick.
        for (var i = 0; i < list.Count && i < weights.Count; i++)
        {
            sum += weights[i];
            if (sum > randomWeight)
                return list[i];
        }

        return list.GetRandom(rnd);
    }
}
