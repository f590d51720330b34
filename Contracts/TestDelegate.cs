/*
 * A delegate type with no parameters and no return value.
 */
namespace Contracts
{
    public delegate void TestDelegate();
}
