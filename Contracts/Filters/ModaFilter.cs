/*
 * Estimates a mode of a series. Each value is truncated toward zero to an int bucket and the hits
 * per bucket are counted. The result is the average of the keys of all buckets that share the
 * highest count. Null or empty input gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Contracts.Filters
{
    public class ModaFilter : ISeriesToValueFilter
    {
        public double? GetFilterValue(IEnumerable<double> inputPoints)
        {
            double? result = null;
            if ((inputPoints != null) && (inputPoints.Count() > 0))
            {
                var intervalsFrequency = new Dictionary<int, int>();
                foreach (double value in inputPoints)
                {
                    // The cast truncates toward zero, so 2.9 and 2.1 both count as 2, and -0.9
                    // counts as 0.
                    int key = (int)(value);
                    int count = 1;
                    if (intervalsFrequency.ContainsKey(key))
                    {
                        count = intervalsFrequency[key];
                        intervalsFrequency[key] = count + 1;
                    }
                    else
                    {
                        intervalsFrequency.Add(key, count);
                    }
                }

                int max = intervalsFrequency.Max(i => i.Value);
                var modas = new List<int>();
                foreach (var item in intervalsFrequency)
                {
                    if (item.Value == max)
                    {
                        modas.Add(item.Key);
                    }

                }

                if (modas.Any())
                {
                    // On a tie the result is the mean of the tied keys: buckets 1 and 4 seen twice
                    // each give 2.5, which is no bucket at all.
                    result = modas.Average();
                }
            }

            return result;
        }
    }
}
