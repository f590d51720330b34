using Contracts.Models;

namespace LSD102ALib.Models
{
    /// <summary>
    /// Модель кадра сканера LSD102A: все точки в линии 0, в сантиметрах
    /// </summary>
    public class LSD102AScannerFrameModel
    {
        /// <summary>
        /// Общий кадр лазерного сканера
        /// </summary>
        public LaserScannerFrameModel LaserScanerFrame { get; set; } = new LaserScannerFrameModel();
    }
}
