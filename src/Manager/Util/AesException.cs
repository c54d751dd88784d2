/*
 * Defines an exception type whose constructors only forward an optional message and inner
 * exception to Exception.
 */
using System;

namespace MailBiz.Manager.Util
{
    public class AesException : Exception
    {
        public AesException() { }
        public AesException(String message) : base(message) { }
        public AesException(String message, Exception inner) : base(message,inner) { }
    }
}
