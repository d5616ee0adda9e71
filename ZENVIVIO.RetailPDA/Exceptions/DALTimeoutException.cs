/*
 * Carries a message and an optional inner exception to the base Exception and adds nothing else.
 */
namespace ZENVIVIO.RetailPDA.Exceptions
{
    using System;

    public class DALTimeoutException : Exception
    {
        public DALTimeoutException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
