/*
 * Groups the settings MultiSensor reads. A new instance is both an intersection and a speed
 * sensor, with an enabled Y range of 0 to 300, 120-degree sectors, a 200 timeout and a 10 percent
 * weight threshold.
 */
using System;

namespace Contracts.Models
{
    public class MultiSensorParametersModel
    {

        public LaserScannerMultiSensorCalibrationModel LaserScannerCalibrations { get; set; }
        public bool IsIntersectionSensor { get; set; }
        public UInt16 StatusChangeTimeout { get; set; }
        public bool IsSpeedSensor { get; set; }

        /// <summary>
        /// Read as a percentage of the sector area in MultiSensor.SetParameters.
        /// </summary>
        public byte ThresholdWeight { get; set; }

        public MultiSensorParametersModel()
        {
            LaserScannerCalibrations = new LaserScannerMultiSensorCalibrationModel() { 
            EnableYRange = true, 
            MinY = 0,
            MaxY = 300,
            SpeedSensorSectorAngle = 120,
            IntersectionSensorSectorAngle = 120
            };
            IsIntersectionSensor = true;
            StatusChangeTimeout = 200;
            IsSpeedSensor = true;
            ThresholdWeight = 10;
        }
    }
}
