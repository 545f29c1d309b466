/*
 * Exception that only passes its message to the base Exception.
 */
using System;

namespace Lorveza.Com.THS.Storage
{
    public class UniqueIdGenerationException : Exception
    {
        public UniqueIdGenerationException(string message) : base(message)
        {
        }
    }
}
