/*
 * Returns the median of a series of doubles as a nullable value: null for a null or empty series,
 * otherwise the middle of the sorted values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Contracts.Filters
{
    public class MedianFilter : ISeriesToValueFilter
    {
        public double? GetFilterValue(IEnumerable<double> inputPoints)
        {
            double? result = null;
            if ((inputPoints != null) && (inputPoints.Count() > 0))
            {
                result = inputPoints.First();
                if (inputPoints.Count() > 1)
                {
                    var values = inputPoints.OrderBy(x => x).ToList();
                    int remainder = values.Count % 2;
                    int middle = (int)(Math.Floor(values.Count / 2.0));
                    if (remainder > 0)
                    {
                        result = values.ElementAt(middle);
                    }
                    else
                    {
                        // With an even count, say 4 values, middle is 2, so Skip(1).Take(2)
                        // averages the second and third sorted values.
                        result = values.Skip(middle - 1).Take(2).Average();
                    }
                }
            }

            return result;
        }
    }
}
