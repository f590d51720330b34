/*
 * The write half of IBinarized: it writes an object to a binary writer.
 */
using System.IO;

namespace Contracts
{
    public interface IBinarizedWriteable
    {
        void Write(BinaryWriter writer);
    }
}
