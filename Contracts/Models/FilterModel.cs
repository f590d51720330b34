/*
 * Sliding-window moving average. Each GetFilteredValue call records v and returns the mean of the
 * last windowSize values, or the mean of all values so far while fewer have arrived. Two running
 * sums avoid re-adding the whole window on every call.
 */
using System.Collections.Generic;

namespace Contracts.Models
{
    public class FilterModel
    {
        private const uint DEFAULTWINDOWSIZE = 10;
        public FilterModel() : this(DEFAULTWINDOWSIZE)
        {
        }
        public FilterModel(uint windowSize)
        {
            _windowSize = windowSize;
            _sourceData = new List<double>();
            _headsum = 0;
            _tailsum = 0;
        }

        private readonly uint _windowSize;
        private List<double> _sourceData;
        private double _headsum;
        private double _tailsum;

        public double GetFilteredValue(double v)
        {
            int N = _sourceData.Count;
            _headsum += v;
            int tail = N - (int)_windowSize;
            if (tail >= 0)
            {
                _tailsum += _sourceData[tail];
            }
            // Example with window 3 and inputs 1, 2, 3, 4: on the fourth call headsum is 10 and
            // tailsum is 1, which gives 9 / 3 = 3.
            var res = (_headsum - _tailsum) / System.Math.Min(N + 1, _windowSize);
            _sourceData.Add(v);
            return res;
        }
    }
}
