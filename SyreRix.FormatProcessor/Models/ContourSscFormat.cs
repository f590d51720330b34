/*
 * SSC format: the base binary layout and Reflect with its own signature and tag, so the base
 * loader checks for that signature.
 */
using System;
using System.Text;
using SyreRix.FormatProcessor.Extensions;
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Shared;

namespace SyreRix.FormatProcessor.Models
{
    public class ContourSscFormat : ContourBaseFormat
    {
        public ContourSscFormat()
        {
            Signature = BitConverter.ToUInt64(Encoding.ASCII.GetBytes("SICK 1.0"), 0);
            Tag = "SSC format";
        }
    }
}
