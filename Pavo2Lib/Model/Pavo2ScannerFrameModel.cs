/*
 * A scan frame in two forms: the shared LaserScannerFrameModel with Cartesian point lines, and a
 * collection of polar RawPointModel points. Both are exposed as properties that raise
 * PropertyChanged on assignment. Clone gives the frame loop a separate object to publish, and
 * ToBinary serializes the shared frame only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Contracts.Models;


namespace Pavo2Lib.Model
{
    /// <summary>
    /// Модель кадра сканера Pavo2
    /// </summary>
    public class Pavo2ScannerFrameModel : INotifyPropertyChanged, ICloneable
    {
        ////модель кадра
        private Contracts.Models.LaserScannerFrameModel _laserScanerFrame;
        private ObservableCollection<RawPointModel> _rawpoints;

        /// <summary>
        /// Общий кадр лазерного сканера
        /// </summary>
        public Contracts.Models.LaserScannerFrameModel LaserScanerFrame
        {
            get
            {
                return _laserScanerFrame;
            }

            set
            {
                _laserScanerFrame = value;
                // Raised on every assignment, even of the same frame. Changes to points inside it
                // are not reported here.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LaserScanerFrame)));
            }
        }

        /// <summary>
        /// Коллекция сырых точек кадра
        /// </summary>
        public ObservableCollection<RawPointModel> RawPoints
        {
            get
            {
                return _rawpoints;
            }

            set
            {
                _rawpoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RawPoints)));
            }
        }

        /// <summary>
        /// Создание обьекта модели кадра
        /// </summary>
        public Pavo2ScannerFrameModel()
        {
            // The default frame starts with exactly one empty line of points.
            LaserScanerFrame = new Contracts.Models.LaserScannerFrameModel()
            {
                Lines = new List<List<Contracts.Tools.MathTools.Point3D<double>>>() { new List<Contracts.Tools.MathTools.Point3D<double>>() }
            }; //одна линия
            RawPoints = new ObservableCollection<RawPointModel>();
        }

        /// <inheritdoc/>
        public object Clone()
        {
            // Copies the timestamp and builds new outer containers. The new line list still holds
            // the same inner point lists, and the new collection the same RawPointModel objects,
            // so editing a point shows in both frames.
            return new Pavo2ScannerFrameModel()
            {
                LaserScanerFrame = new LaserScannerFrameModel()
                {
                    Timestamp = LaserScanerFrame.Timestamp,
                    Lines = new List<List<Contracts.Tools.MathTools.Point3D<double>>>(LaserScanerFrame.Lines)
                },
                RawPoints = new ObservableCollection<RawPointModel>(RawPoints)
            };
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Сериализация кадра в байтовые данные
        /// </summary>
        public byte[] ToBinary()
        {
            // RawPoints are not part of the bytes.
            return LaserScanerFrame.ToBinary();
        }
    }
}
