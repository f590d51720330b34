/*
 * Fixed byte patterns that the client matches at the start of received packets and writes into the
 * parameter packets it sends.
 */
namespace CX1S3Lib.Sdk;

public static class Sdk
{
    /// <summary>
    /// Parse receives only the bytes after this eight-byte header.
    /// </summary>
    public static readonly byte[] GetParametersHeader = [0xA5, 0xFF, 0x00, 0x5A, 0x11, 0x11, 0x55, 0x55];
    public static readonly byte[] SetParametersHeader = [0xAA, 0x00, 0xFF, 0x11, 0x22, 0x22, 0xAA, 0xAA];
    public static readonly byte[] GetSetParametersTail = [0x0F, 0xF0];

    public static readonly byte[] SingleEchoInitialFrame = [0xFF, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0x11];
    public static readonly byte[] DoubleEchoInitialFrame = [0xFF, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0x11, 0x22, 0x33, 0x44, 0x55];
}
