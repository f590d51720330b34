/*
 * Holds one filtered scanner frame in two forms. LaserScanerFrame carries the timestamp and
 * Cartesian points in a single line. RawPoints keeps the matching polar values, holding points at
 * the same indices as that line. _3iT1Scanner builds one instance per device frame, and ToBinary
 * serializes only the Cartesian part.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Contracts.Models;
using static Contracts.Tools.MathTools;

namespace _3iT1ScannerLib.Models
{
    public class _3iT1ScannerFrameModel
    {
        private Contracts.Models.LaserScannerFrameModel _laserScanerFrame;
        private ObservableCollection<RawPointModel> _rawpoints;

        public event PropertyChangedEventHandler PropertyChanged;

        public LaserScannerFrameModel LaserScanerFrame
        {
            set
            {
                _laserScanerFrame = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("LaserScanerFrame"));
            }
            get
            {
                return _laserScanerFrame;
            }
        }

        public ObservableCollection<RawPointModel> RawPoints
        {
            set
            {
                _rawpoints = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("RawPoints"));
            }
            get
            {
                return _rawpoints;
            }
        }

        public _3iT1ScannerFrameModel()
        {
            // Exactly one empty line is created so that callers can append to Lines[0] without
            // checking.
            LaserScanerFrame = new LaserScannerFrameModel { Lines = new List<List<Point3D<double>>> { new List<Point3D<double>>() } };
            RawPoints = new ObservableCollection<RawPointModel>();
        }

        /// <summary>
        /// The ObservableCollection constructor copies only the list, so the clone shares the same
        /// RawPointModel instances with the source.
        /// </summary>
        public object Clone()
        {
            return new _3iT1ScannerFrameModel
            {
                LaserScanerFrame = (LaserScannerFrameModel)LaserScanerFrame.Clone(),
                RawPoints = new ObservableCollection<RawPointModel>(RawPoints)
            };
        }

        /// <summary>
        /// RawPoints are not part of the output.
        /// </summary>
        public byte[] ToBinary()
        {
            return LaserScanerFrame.ToBinary();
        }
    }
}
