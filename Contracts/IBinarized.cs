/*
 * Reads an object from a binary reader and writes it to a binary writer.
 */
using System.IO;

namespace Contracts
{
    public interface IBinarized
    {
        void Read(BinaryReader reader);

        void Write(BinaryWriter writer);
    }
}
