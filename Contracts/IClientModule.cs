/*
 * A client module exposes only a read-only name.
 */
namespace Contracts
{
    public interface IClientModule
    {
        string Name { get; }

    }
}
