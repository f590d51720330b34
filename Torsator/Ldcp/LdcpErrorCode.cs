/*
 * Codes held by LdcpException: Session casts a reply's integer error code here, or else reports
 * InvalidMessage.
 */
namespace Torsator.Ldcp
{
	/// <summary>
	/// LDCP response error codes.
	/// </summary>
	public enum LdcpErrorCode : int
	{
		NoError = 0,
		InvalidMessage = -1,
		ChecksumMismatch = -2,
		JsonRpcParseError = -32700,
		JsonRpcInvalidRequest = -32600,
		JsonRpcMethodNotFound = -32601,
		JsonRpcInvalidParams = -32602,
		JsonRpcInternalError = -32603,
	}
}
