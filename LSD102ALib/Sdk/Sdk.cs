namespace LSD102ALib.Sdk
{
    /// <summary>
    /// Константы обмена со сканером LSD102A (обмен собственный, см. LSD102A.cs)
    /// </summary>
    public static class Sdk
    {
        /// <summary>
        /// Заголовок пакета, байты 0xa5 0x5a
        /// </summary>
        public const ushort Header = 0x5aa5;

        /// <summary>
        /// Углы передаются в сотых долях градуса
        /// </summary>
        public const double AngleScale = 100;

        /// <summary>
        /// Расстояния передаются в миллиметрах, точки кадра строятся в сантиметрах
        /// </summary>
        public const double DistanceScale = 10;

        /// <summary>
        /// Состояние в ответе на установку: отказ
        /// </summary>
        public const byte Refused = 0;

        /// <summary>
        /// Состояние в ответе на установку: применено
        /// </summary>
        public const byte Applied = 1;

        /// <summary>
        /// Состояние в ответе на установку: сохранено, применится после перезапуска устройства
        /// </summary>
        public const byte AppliedAfterRestart = 2;

        /// <summary>
        /// Порт TCP устройства по умолчанию
        /// </summary>
        public const int DefaultPort = 8050;
    }
}
