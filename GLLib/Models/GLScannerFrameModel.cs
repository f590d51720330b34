/*
 * Holds one scanner frame in two forms: a LaserScannerFrameModel with point lines, and a
 * collection of raw polar points. PropertyChanged is raised when either reference is replaced. The
 * constructor gives each instance one empty line and an empty raw point collection, which
 * GL.HandleLadarData fills. Clone copies both parts, and ToBinary serializes only the
 * LaserScannerFrameModel part.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Contracts.Models;

namespace GLLib.Models
{
    /// <summary>
    /// Рамка кадра СЛС для передачи информации о рамке через сетевое соединение
    /// </summary>
    public class GLScannerFrameModel : INotifyPropertyChanged, ICloneable
    {
        #region Реализация INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;


        #endregion

        #region Поля
        private LaserScannerFrameModel _laserScanerFrame;
        private ObservableCollection<RawPointModel> _rawpoints;      // Сырые данные выделенных точек в кадре (Полигины и азимут)

        #endregion

        #region Свойства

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

        #endregion

        public GLScannerFrameModel()
        {
            // Lines starts with exactly one empty list, so Lines[0] can be filled without adding a
            // line first.
            LaserScanerFrame = new LaserScannerFrameModel
            {
                Lines = new List<List<Contracts.Tools.MathTools.Point3D<double>>>()
                {
                    new List<Contracts.Tools.MathTools.Point3D<double>>()
                }
            };
            RawPoints = new ObservableCollection<RawPointModel>();
        }

        /// <summary>
        /// RawPoints gets a new collection holding the same RawPointModel objects, so adding or
        /// removing points in the clone leaves the original list untouched, while edits to a point
        /// show in both.
        /// </summary>
        public object Clone()
        {
            return new GLScannerFrameModel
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
}
