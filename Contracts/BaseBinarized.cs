using System.IO;

namespace Contracts
{
    /// <summary>
    /// Процедуры сериализации и десериализации объекта в байтовый поток
    /// </summary>
    public abstract class BaseBinarized : IBinarized
    {
        /// <summary>
        /// Заполнение объекта значениями из байтового потока
        /// </summary>
        /// <param name="reader">Поток , получаемый из массива байтов с помощью класса MemoryStream</param>
        public abstract void Read(BinaryReader reader);

        /// <summary>
        /// Сериализация объекта в байтовый поток
        /// </summary>
        /// <param name="writer">Поток для заполнения его байтами массива</param>
        public abstract void Write(BinaryWriter writer);

        /// <summary>
        /// Заполнение объекта значениями из байтового массива
        /// </summary>
        /// <param name="data">Масси, из которого получается байтовый поток с помощью класса MemoryStream</param>
        public void Read(byte[] data)
        {
            // A null array makes MemoryStream throw before Read runs.
            using (MemoryStream ms = new MemoryStream(data))
            using (BinaryReader br = new BinaryReader(ms))
            {
                Read(br);
            }
        }

        /// <summary>
        /// Выгрузка объекта в байтовый массив
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {
            byte[] data = new byte[0];
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                Write(bw);
                bw.Flush();
                data = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(data, 0, data.Length);
            }
            return data;
        }
    }
}
