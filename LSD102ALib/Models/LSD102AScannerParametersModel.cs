namespace LSD102ALib.Models
{
    /// <summary>
    /// Модель параметров сканера LSD102A; углы в градусах, 0° - направление вперёд
    /// </summary>
    public class LSD102AScannerParametersModel
    {
        /// <summary>
        /// Скорость вращения, оборотов (кадров) в секунду
        /// </summary>
        public ushort RotateSpeed { get; set; } = 50;

        /// <summary>
        /// Угловое разрешение (шаг точек)
        /// </summary>
        public double AngularResolution { get; set; } = 0.25;

        /// <summary>
        /// Начальный угол
        /// </summary>
        public double StartAngle { get; set; } = -135;

        /// <summary>
        /// Конечный угол
        /// </summary>
        public double EndAngle { get; set; } = 135;

        /// <summary>
        /// Поправка угла, которую устройство уже учитывает в углах кадра; только читается,
        /// SetActionParameters её не передаёт
        /// </summary>
        public double AngleCorrection { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"Speed: {RotateSpeed}, Resolution: {AngularResolution}, Angles: {StartAngle}..{EndAngle}, Correction: {AngleCorrection}";
        }
    }
}
