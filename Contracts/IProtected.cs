/*
 * Holds login and password strings as settable properties.
 */
namespace Contracts
{
    public interface IProtected
    {
        string Login { get; set; }

        string Password { get; set; }

    }
}
