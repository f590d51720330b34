namespace Pavo2Lib.Model
{
    /// <summary>
    /// Модель параметров сканера Pavo2
    /// </summary>
    public class Pavo2ScannerParametersModel
    {
        /// <summary>
        /// Имя сканера
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Скорость вращения
        /// </summary>
        public int RotateSpeed { get; set; }

        /// <summary>
        /// Degrees between neighbouring points. The device carries this value in hundredths.
        /// </summary>
        public double AngleResolution { get; set; }

        /// <summary>
        /// Начальный угол
        /// </summary>
        public double StartAngle { get; set; }

        /// <summary>
        /// Конечный угол
        /// </summary>
        public double EndAngle { get; set; }

        /// <summary>
        /// Режим использования (на улице или помещении)
        /// </summary>
        public bool IsOutdoor { get; set; }

        /// <summary>
        /// Статус отображения доп эхо
        /// </summary>
        public bool IsEcho { get; set; }

        /// <summary>
        /// Состояние рассчета интенсивности
        /// </summary>
        public bool IsIntensity { get; set; }

        /// <summary>
        /// Создание обьекта параметров сканера Pavo2
        /// </summary>
        public Pavo2ScannerParametersModel()
        {
            this.Name = "Pavo2";
            // The defaults are 50 rotate speed, 0.08 resolution, a 40 to 320 range, and all three
            // modes on.
            this.RotateSpeed = 50;
            this.AngleResolution = 0.08;
            this.StartAngle = 40;
            this.EndAngle = 320;
            this.IsOutdoor = true;
            this.IsEcho = true;
            this.IsIntensity = true;
        }
    }
}
