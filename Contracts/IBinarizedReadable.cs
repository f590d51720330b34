/*
 * The read half of IBinarized: it fills an object from a binary reader.
 */
using System.IO;

namespace Contracts
{
    public interface IBinarizedReadable
    {
        void Read(BinaryReader reader);
    }
}
