/*
 * Save returns SpeedData, or null when it is unset; the directory argument is ignored and nothing
 * is written.
 */
using System;

namespace Contracts.Models
{
    public class SpeedSavedFrameModel: ISavedFrame
    {
        public object Save(string dir) {
            object result = null;
            if (SpeedData != null) {
                result = SpeedData;
            }
            return result;
          
        }

        public Tuple<double,double> SpeedData { get; set; }
    }
}
