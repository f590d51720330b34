/*
 * One BCP packet: the points of the first line plus the packet fields that the BCP file stores
 * around them.
 */
using System.Collections.Generic;
using System.Linq;
using SyreRix.FormatProcessor.Extensions;
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Shared;

namespace SyreRix.FormatProcessor.Models
{
    public class ContourBcp : IContour2D
    {
        public double Timestamp { get; set; }

        /// <summary>
        /// Item - line
        /// </summary>
        public List<List<Point2D>> Lines { get; set; }
        /// <summary>
        /// Sequence number, which starts at 1 when ToBcp builds the packets;
        /// ContourBcpFormat.Reflect reorders these for Z.
        /// </summary>
        public uint PacketCounter { get; set; }
        /// <summary>
        /// Gap to the previous packet in microseconds; the loader sums these gaps to rebuild
        /// Timestamp, which the file does not hold.
        /// </summary>
        public uint FrameInterval { get; set; }
        public float Delta { get; set; }
        public ushort Calibration { get; set; }

        public ContourBcp()
        {
            Lines = new List<List<Point2D>> { new List<Point2D>() };
        }

        public override string ToString()
        {
            var count = 0;
            if (Lines.Count > 0)
                count = Lines.Sum(i => i.Count);
            return $"PacketCounter: {PacketCounter}, FrameInterval: {FrameInterval}, Timestamp: {Timestamp}, Delta: {Delta}, Calibration: {Calibration}, Points number: {count}";
        }
    }
}
