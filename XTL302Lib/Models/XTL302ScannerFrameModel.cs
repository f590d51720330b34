/*
 * Holds one scanner sweep twice: as Cartesian points in LaserScanerFrame.Lines[0] and as raw
 * azimuth/distance/intensity records. Clone makes the snapshot that is published while the
 * original keeps being refilled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Contracts.Models;
using static Contracts.Tools.MathTools;

namespace XTL302Lib.Models
{
    public class XTL302ScannerFrameModel : INotifyPropertyChanged, ICloneable
    {
        private LaserScannerFrameModel _laserScanerFrame;
        private ObservableCollection<RawPointModel> _rawpoints;

        public event PropertyChangedEventHandler PropertyChanged;
        
        public LaserScannerFrameModel LaserScanerFrame
        {
            get => _laserScanerFrame;
            set
            { 
                _laserScanerFrame = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LaserScanerFrame)));
            }
        }

        public ObservableCollection<RawPointModel> RawPoints
        {
            get => _rawpoints;
            set
            {
                _rawpoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RawPoints)));
            }
        }

        /// <summary>
        /// Lines starts with one inner list because points are always appended to Lines[0].
        /// </summary>
        public XTL302ScannerFrameModel()
        {
            LaserScanerFrame = new LaserScannerFrameModel()
            {
                Lines = new List<List<Point3D<double>>>() { new List<Point3D<double>>() }
            };
            RawPoints = new ObservableCollection<RawPointModel>();
        }

        /// <summary>
        /// RawPoints is copied into a new collection, so clearing the original does not empty the
        /// clone; the point objects themselves are shared.
        /// </summary>
        public object Clone()
        {
            return new XTL302ScannerFrameModel()
            {
                LaserScanerFrame = (LaserScannerFrameModel)LaserScanerFrame.Clone(),
                RawPoints = new ObservableCollection<RawPointModel>(RawPoints)
            };
        }

        public byte[] ToBinary()
        {
            return LaserScanerFrame.ToBinary();
        }
    }

    /// <summary>
    /// One reading as received: azimuth in degrees, distance as raw value / 10, intensity as raw
    /// value / 100.
    /// </summary>
    public class RawPointModel : INotifyPropertyChanged
    {
        private float _azimuth;
        private float _distance;
        private float _intensity;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so each setter reports
        /// itself.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public float Azimuth
        {
            get => _azimuth;
            set { _azimuth = value; OnPropertyChanged();}
        }
        public float Distance
        {
            get => _distance;
            set
            {
                _distance = value;
                OnPropertyChanged();
            }
        }
        public float Intensity
        {
            get => _intensity;
            set
            {
                _intensity = value;
                OnPropertyChanged();
            }
        }
    }
}
