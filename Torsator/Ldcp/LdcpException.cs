namespace Torsator.Ldcp
{
	/// <summary>
	/// An exception type that encapsulates LDCP response error failures.
	/// </summary>
	public class LdcpException : System.Exception
	{
		/// <summary>
		/// Holds the code from the response, or InvalidMessage when the error has no integer code.
		/// </summary>
		LdcpErrorCode _errorCode;

		/// <summary>
		/// Creates an instance of the LdcpException class.
		/// </summary>
		/// <param name="errorCode">An LDCP response error code.</param>
		public LdcpException(LdcpErrorCode errorCode)
		{
			_errorCode = errorCode;
		}

		/// <summary>
		/// Gets the LDCP response error code used to create this exception.
		/// </summary>
		public LdcpErrorCode ErrorCode
		{
			get
			{
				return _errorCode;
			}
		}
	}
}
