namespace LSHS1Lib.Sdk
{
	/// <summary>
	/// Протокол взаимодействия с устройствами лидаров LSHS1
	/// </summary>
	public static class Sdk
	{
		// Команда получения параметров устройства, отправляемая от системы на устройство
		public static readonly byte[] GetParametersHeader = { 0xA5, 0xFF, 0x00, 0x5A, 0x11, 0x11, 0x55, 0x55 };
		// Команда установки параметров устройства, отправляемая от системы на устройство
		public static readonly byte[] SetParametersHeader = { 0xAA, 0x00, 0xFF, 0x11, 0x22, 0x22, 0xAA, 0xAA };
		// Завершающие байты команд получения и установки параметров 
		public static readonly byte[] GetSetParametersTail = { 0x0F, 0xF0 };
	}
}
