/*
 * Defines the client core's error codes and an exception that carries one, with the code's name as
 * its message. The code is written into serialization data under the key EC and read back from it,
 * so it survives serialization of the exception.
 */
using System;

namespace NOAHErrorHandling
{
    public enum ErrorCode
    {
        UnExpectedResponse,
        ActionHasBeenRemoved,
        ActionNotExist,
        SessionNotExist
    }

    /// <summary>
    /// An error of the client core, with its code.
    /// </summary>
    [Serializable]
    public class NoahException : Exception
    {
        public ErrorCode EC { get; private set; }

        /// <summary>
        /// The message is the enum name; for example, ErrorCode.SessionNotExist gives
        /// "SessionNotExist".
        /// </summary>
        public NoahException(ErrorCode ec)
            : base(ec.ToString())
        {
            EC = ec;
        }

        public NoahException(ErrorCode ec, Exception inner)
            : base(ec.ToString(), inner)
        {
            EC = ec;
        }

        protected NoahException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // This must use the same key and the same int form that GetObjectData writes below.
            EC = (ErrorCode)info.GetInt32("EC");
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("EC", (int)EC);
        }
    }
}
