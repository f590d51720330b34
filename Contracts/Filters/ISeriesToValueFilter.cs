/*
 * Reduces a series of values to a single value; the nullable result allows returning no value.
 */
using System.Collections.Generic;

namespace Contracts.Filters
{
    public interface ISeriesToValueFilter
    {
        double? GetFilterValue(IEnumerable<double> inputPoints);
    }
}
