using System;
using System.Collections.Generic;
using System.Linq;

namespace Contracts.Filters
{
    /// <summary>
    /// Applies a simple moving average with a fixed period through ALGLIB. It can optionally set
    /// aside leading and trailing non-positive values.
    /// </summary>
    public class SmaExFilter
    {
        private uint _period;
        private bool _trimZeros;

        public SmaExFilter(uint period, bool trimZeros = false)
        {
            _period = period;
            _trimZeros = trimZeros;
        }

        /// <summary>
        /// This method applies a simple moving average filter on an immutable collection of values.
        /// If 'trimZeros' is set to true, only positive values are filtered; leading and trailing non-positive values are kept unchanged around the result.
        /// </summary>
        /// <param name="values">
        /// A collection of input values to be filtered.
        /// </param>
        /// <returns>
        /// A new collection of values with the simple moving average filter applied.
        /// </returns>
        /// <exception cref="Exception">
        /// Throws an exception if the period is not positive.
        /// </exception>
        public IEnumerable<double> Filtering(List<double> values)
        {
            // A period of zero is rejected before any list is built.
            if (_period == 0)
            {
                throw new Exception("Period should be positive.");
            }

            var res = new List<double>();
            var left = new List<double>();
            var valuesList = new List<double>();
            var right = new List<double>();

            // Trim zeros
            if (_trimZeros)
            {
                var count = values.Count;

                // Leading values collect up to the first positive one. If every value is
                // non-positive, all of them end up here.
                for (var i = 0; i < count; ++i)
                {
                    if (values[i].CompareTo(0d) > 0)
                    {
                        break;
                    }

                    left.Add(values[i]);
                }

                // The loop stops at left.Count, so values already taken as leading are never also
                // taken as trailing.
                for (var i = count - 1; i >= left.Count; --i)
                {
                    if (values[i].CompareTo(0d) > 0)
                    {
                        break;
                    }

                    // Inserting at 0 keeps the trailing values in their original order.
                    right.Insert(0, values[i]);
                }
            }

            foreach (var value in values)
            {
                // When trimming, every non-positive value is dropped, interior ones too. The
                // output is then shorter than the input whenever such values lie between positive
                // ones.
                if (value.CompareTo(0d) > 0 || !_trimZeros)
                {
                    valuesList.Add(value);
                }
            }

            // Filter values
            var doubles = valuesList.ToArray();
            // filtersma replaces the array in place. An empty array is passed through when every
            // value was trimmed.
            alglib.filtersma(ref doubles, doubles.Length, (int)_period);
            
            if (left.Any())
            {
                res.AddRange(left);
            }

            if (doubles != null && doubles.Any())
            {
                res.AddRange(doubles);
            }

            if (right.Any())
            {
                res.AddRange(right);
            }

            return res;
        }
    }
}
