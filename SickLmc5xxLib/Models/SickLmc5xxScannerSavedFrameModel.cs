using Contracts;
using System;

namespace SickLmc5xxLib.Models
{
    /// <summary>
    /// Класс для сохранения данных
    /// </summary>
    public class SickLmc5xxScannerSavedFrameModel : ISavedFrame
    {
        #region Поля, Свойства

        /// <summary>
        /// Бинарные данные
        /// </summary>
        public byte[] Buffer
        {
            get;
            set;
        }
        #endregion

        #region ISavedFrame

        /// <summary>
        /// Метод конвертации в сохраняемый объект
        /// </summary>
        /// <param name="dir">Директория сохранения</param>
        /// <returns>Объект класса</returns>
        public object Save(string dir)
        {
            object res = null;
            // An empty or missing buffer saves as null, so callers must expect null. The dir
            // argument is not used.
            if ((Buffer != null) && (Buffer.Length > 0))
            {
                res = Buffer;
            }
            return res;
        }

        #endregion
    }
}
