/*
 * Turns a server-reported error code and description into an exception, and keeps both across
 * binary serialization. GetObjectData writes the two values under fixed keys, and the protected
 * constructor reads them back under the same keys.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Server.Client
{
    [Serializable]
    public class ResponseErrorException : Exception
    {
        public ResponseErrorException()
        {
        }

        public ResponseErrorException(string message) : base(message)
        {
        }

        public ResponseErrorException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// The message joins both values with a comma, so code 5 with description Bad request gives
        /// the message "5, Bad request". The other constructors leave ErrorCode at 0 and
        /// ErrorDescription null.
        /// </summary>
        public ResponseErrorException(int errorCode, string errorDescription)
            : base($"{errorCode}, {errorDescription}")
        {
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
        }

        protected ResponseErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // These keys must match the nameof strings written in GetObjectData, or reading them
            // throws during deserialization.
            ErrorCode = info.GetInt32("ErrorCode");
            ErrorDescription = info.GetString("ErrorDescription");
        }

        public int ErrorCode { get; set; }
        public string ErrorDescription { get; set; }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));

            info.AddValue(nameof(ErrorCode), ErrorCode);
            info.AddValue(nameof(ErrorDescription), ErrorDescription);
            base.GetObjectData(info, context);
        }
    }
}
