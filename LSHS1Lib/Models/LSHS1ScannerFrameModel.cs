/*
 * Holds one scanner frame in two forms: a Cartesian point cloud in LaserScanerFrame and the raw
 * readings behind it in RawPoints, each entry a RawPointModel. Each property setter raises
 * PropertyChanged with that property's name, so listeners hear when a whole object is replaced;
 * changes inside the collections come only from the collections' own events. Clone gives the
 * receive loop a separate frame to hand to data listeners.
 */
using Contracts.Models;
using System.Buffers.Binary;
using System;
using static Contracts.Tools.MathTools;
using System.Collections.Generic;

namespace LSHS1Lib.Models
{
    /// <summary>
    /// Фрейм сканера. Насколько я понимаю, фрейм сканера - это объект, содержащий в себе последовательность сферических лучей
    /// </summary>
    public class LSHS1ScannerFrameModel : System.ComponentModel.INotifyPropertyChanged, ICloneable
    {
        private Contracts.Models.LaserScannerFrameModel _laserScanerFrame;
        /// <summary>
        /// Полезное, как я понимаю, облако точек, которое вернулось с лидара.
        /// </summary>
        public Contracts.Models.LaserScannerFrameModel LaserScanerFrame
        {
            get { return _laserScanerFrame; }
            set
            {
                _laserScanerFrame = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(LaserScanerFrame)));
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<RawPointModel> _rawpoints;
        /// <summary>
        /// Сырые данные, полученные с лидара. Коллекция точек с параметрами V угол, азимут, дистанции и интенсивность. 
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<RawPointModel> RawPoints
        {
            get { return _rawpoints; }
            set
            {
                _rawpoints = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(RawPoints)));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Конструктор. Формироует объекты с пустыми данными 
        /// </summary>
        public LSHS1ScannerFrameModel()
        {
            // The frame starts with one empty line, so Lines[0] exists and the receive loop can
            // append every point to it without checking.
            LaserScanerFrame = new LaserScannerFrameModel
            {
                Lines = new List<List<Point3D<double>>> { new List<Point3D<double>>()}
            };

            RawPoints = new System.Collections.ObjectModel.ObservableCollection<RawPointModel>();
        }

        /// <summary>
        /// The new collection holds the same RawPointModel objects, so later adds or clears on the
        /// source do not reach the copy, but edits to a point's fields do; LaserScanerFrame is
        /// copied by its own Clone.
        /// </summary>
        public object Clone()
        {
            return new LSHS1ScannerFrameModel
            {
                LaserScanerFrame = (LaserScannerFrameModel)LaserScanerFrame.Clone(),
                RawPoints = new System.Collections.ObjectModel.ObservableCollection<RawPointModel>(RawPoints)
            };
        }

        /// <summary>
        /// Only the point cloud is serialized; RawPoints are left out.
        /// </summary>
        public byte[] ToBinary() => LaserScanerFrame.ToBinary();
    }

    /// <summary>
    /// Сырые данные (показатели) с датчика. Для отладки.
    /// </summary>
    public class RawPointModel : System.ComponentModel.INotifyPropertyChanged
    {
        private byte _vAngle;
        public byte VAngle
        {
            get { return _vAngle; }
            set
            {
                _vAngle = value;
                OnPropertyChanged();
            }
        }
        private float _azimuth;
        /// <summary>
        /// Degrees, from a big-endian count of hundredths: 0x1194 = 4500 gives 45.0.
        /// </summary>
        public float Azimuth
        {
            get { return _azimuth; }
            set
            {
                _azimuth = value;
                OnPropertyChanged();
            }
        }
        private float _distance;
        /// <summary>
        /// A two-byte big-endian whole part plus one byte of 1/256 steps: 10 and 128 give 10.5.
        /// </summary>
        public float Distance
        {
            get { return _distance; }
            set
            {
                _distance = value;
                OnPropertyChanged();
            }
        }
        private float _intensity;
        public float Intensity
        {
            get { return _intensity; }
            set
            {
                _intensity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling setter's name, so the setters pass no string.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
