/*
 * Defines an exception type that carries only a caller-supplied message.
 */
using System;

namespace ElraLia.Core
{
    public class CodeSigningException : Exception
    {
        public CodeSigningException(string message) : base(message) { }
    }
}
