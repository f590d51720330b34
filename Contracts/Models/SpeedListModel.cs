/*
 * Keeps a list of speed samples and saves or loads it as XML with XmlSerializer. The root element
 * is named SpeedSensorData and holds a SpeedData list of Speed elements. The indexer and list
 * methods pass straight through to SpeedFrames.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;


namespace Contracts.Models
{
    [XmlType(TypeName = "SpeedSensorData")]
    public class SpeedListModel
    {
        [XmlArray(ElementName = "SpeedData"), XmlArrayItem(ElementName = "Speed")]
        public List<SpeedFrameModel> SpeedFrames { get; set; }

        public int Count {
            get {
                return SpeedFrames.Count;
            } }
           
        public SpeedListModel()
        {
            SpeedFrames = new List<SpeedFrameModel>();
        }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the underlying list.
        /// </summary>
        public SpeedFrameModel this[int index] {
            get {
                return SpeedFrames[index];
            }
            set {
                SpeedFrames[index] = value;
            }
        }

        public void Add(SpeedFrameModel item)
        {
            SpeedFrames.Add(item);
        }

        public void Insert(int index, SpeedFrameModel item)
        {
            SpeedFrames.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            SpeedFrames.RemoveAt(index);
        }
      
        public void Clear() {
            SpeedFrames.Clear();
        }

        public void Save(string path)
        {
            XmlSerializer writer = new XmlSerializer(typeof(SpeedListModel));
            // FileMode.Create overwrites any existing file at the path.
            using (var file = new FileStream(path, FileMode.Create))
            {
                writer.Serialize(file, this);
            }
        }

        /// <summary>
        /// A missing file throws and none is created.
        /// </summary>
        public void Load(string path)
        {
            var reader = new XmlSerializer(typeof(SpeedListModel));
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var record = reader.Deserialize(file) as SpeedListModel;
                // The loaded frames replace the current list with a new list. The instance itself
                // stays the same, so references to it remain valid, but references to the old
                // SpeedFrames list no longer see changes.
                this.SpeedFrames = new List<SpeedFrameModel>(record.SpeedFrames);
            }
        }
    }
}
