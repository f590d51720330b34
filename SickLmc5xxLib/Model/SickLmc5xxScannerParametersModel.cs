namespace SickLmc5xxLib.Model
{
    /// <summary>
    /// Plain settings holder for the scan: rotation in Hz, resolution and angles in degrees. Angles
    /// are whole degrees, so fractional limits read from the device are truncated.
    /// </summary>
    public class SickLmc5xxScannerParametersModel
    {
        #region Поля, Свойства

        /// <summary>
        /// Заданная частота вращения, Гц(обычно 50Гц)
        /// </summary>
        public uint RotateSpeed { get; set; }

        /// <summary>
        /// Угловое разрешение, градусы(0.1667 или 0.125)
        /// </summary>
        public double AngularResolution { get; set; }

        /// <summary>
        /// Начальный угол, градусы
        /// </summary>
        public int StartAngle { get; set; }

        /// <summary>
        /// Конечный угол, градусы
        /// </summary>
        public int StopAngle { get; set; }

        #endregion

        #region Конструктор
        public SickLmc5xxScannerParametersModel()
        {
            // These defaults are also what GetScannerParameters returns when the device reply
            // cannot be parsed.
            RotateSpeed = 50;
            // Максимальное разрешение - 0.125 градуса(для SICK LMC500), но для удобства соответсвия к координатам выбрано 0.1667 градуса
            AngularResolution = 0.1667;
            // The range runs past 0..180 on both sides, so negative start angles are expected and
            // are sent without a plus sign.
            StartAngle = -5;
            StopAngle = 185;
        }
        #endregion
    }
}
