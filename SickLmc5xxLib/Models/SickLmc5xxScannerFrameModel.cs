/*
 * Holds one scanner frame as two views of the same scan: Cartesian points with intensity in the
 * first line of a LaserScannerFrameModel, and the matching angle and radius pairs in RawPoints.
 * Clone gives a copy with its own RawPoints list, and ToBinary hands serialisation to the frame
 * model.
 */
using Contracts;
using Contracts.Models;
using static Contracts.Tools.MathTools;
using System;
using System.Collections.Generic;

namespace SickLmc5xxLib.Models
{
    public class SickLmc5xxScannerFrameModel : ICloneable
    {
        #region Поля, Свойства

        /// <summary>
        /// Данные сканирования
        /// </summary>
        public LaserScannerFrameModel LaserScanerFrame
        {
            get;
            set;
        }

        /// <summary>
        /// Перечень "сырых" данных
        /// </summary>
        public List<SphericPointModel<double>> RawPoints
        {
            get;
            set;
        }
        #endregion

        #region Конструкторы

        public SickLmc5xxScannerFrameModel()
            : base()
        {
            // Lines starts with one empty inner list, so Lines[0] can take points without being
            // created first.
            LaserScanerFrame = new LaserScannerFrameModel()
            {
                Lines = new List<List<Point3D<double>>> { new List<Point3D<double>>() }
            };
            RawPoints = new List<SphericPointModel<double>>();
        }
        #endregion

        #region ICloneable
        /// <summary>
        /// Создание копии объекта
        /// </summary>
        /// <returns>Копия the cloned object</returns>
        public object Clone()
        {
            // RawPoints gets a new list, so adding or removing points in the copy leaves this
            // object's list unchanged.
            return new SickLmc5xxScannerFrameModel()
            {
                LaserScanerFrame = (LaserScannerFrameModel)this.LaserScanerFrame.Clone(),
                RawPoints = new List<SphericPointModel<double>>(RawPoints)
            };
        }

        /// <summary>
        /// Метод для получения бинарных данных
        /// </summary>
        /// <returns>Бинарные данные</returns>
        public byte[] ToBinary()
        {
            return LaserScanerFrame.ToBinary();
        }

        #endregion

    }
}
