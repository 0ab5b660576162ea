using System;
using System.Runtime.InteropServices;

namespace quasanix.purifier_api.errors
{
    /// <summary>
    /// The exception the API throws and reports: it carries an <see cref="ErrorCodes_e"/> code.
    /// Wrapping another exception keeps that exception's code when it is one of these, gives
    /// ERR_COM_EXCEPTION for a COM failure and ERR_UNKNOWN otherwise; the InnerException*
    /// properties describe the wrapped exception (or this one when nothing is wrapped).
    /// </summary>
    [Serializable]
    public class PurifierApiInternalException : Exception
    {
        public ErrorCodes_e ErrorCode { get; private set; }

        public PurifierApiInternalException(string message, ErrorCodes_e errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public PurifierApiInternalException(string message, ErrorCodes_e errorCode, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public PurifierApiInternalException(Exception innerException)
            : base(innerException == null ? string.Empty : innerException.Message, innerException)
        {
            var purifierException = innerException as PurifierApiInternalException;
            if (purifierException != null)
                ErrorCode = purifierException.ErrorCode;
            else if (innerException is COMException)
                ErrorCode = ErrorCodes_e.ERR_COM_EXCEPTION;
            else
                ErrorCode = ErrorCodes_e.ERR_UNKNOWN;
            if (innerException != null)
                HResult = innerException.HResult;
        }

        private Exception described
        {
            get { return InnerException ?? this; }
        }

        public string InnerExceptionMessage
        {
            get { return described.Message; }
        }

        public string InnerExceptionType
        {
            get { return described.GetType().FullName; }
        }

        public int InnerExceptionHResult
        {
            get { return described.HResult; }
        }

        public string InnerExceptionStackTrace
        {
            get { return described.StackTrace ?? StackTrace ?? string.Empty; }
        }
    }
}
