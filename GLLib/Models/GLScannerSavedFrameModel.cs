using Contracts;

namespace GLLib.Models
{
    /// <summary>
    /// Структура ПСС. Используется только для передачи данных в клиент.
    /// При хранении ПСС в файле следует использовать бинарный формат
    /// </summary>
    public class GLScannerSavedFrameModel : ISavedFrame
    {
        /// <summary>
        /// Кадр сканера
        /// </summary>
        public GLScannerFrameModel Frame { get; set; }

        #region Реализация ISaveFrame

        /// <summary>
        /// The directory is not used and nothing is written; the in-memory frame is returned to the
        /// client.
        /// </summary>
        public object Save(string dir)
        {
            return Frame;
        }
        #endregion
    }
}
