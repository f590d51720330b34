/*
 * One speed sample, serialized as the XML attributes Time and Interpolated on its element.
 */
using System.Xml.Serialization;

namespace Contracts.Models
{
    public class SpeedFrameModel
    {
        [XmlAttribute(AttributeName = "Time")]
        public uint Timestamp { get; set; }

        [XmlAttribute(AttributeName = "Interpolated")]
        public double Value { get; set; }      
    }
}
