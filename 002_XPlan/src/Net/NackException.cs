/*
 * Exception carrying a NackCodes value in Code, optionally with a message, so the code that
 * catches it can tell which negative acknowledgment code applies.
 */
using System;

namespace XPlan.Net
{
    public class NackException : ApplicationException    
    {
        public NackCodes Code;
        public NackException(NackCodes code)
        {
            Code = code;
        }
        public NackException(NackCodes code, string message)
            : base(message)
        {
            Code = code;
        }        
    }
}
