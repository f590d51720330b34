/*
 * Saves a frame to a path and returns an untyped result object.
 */
namespace Contracts
{
    public interface ISavedFrame
    {
        object Save(string path);
    }
}
