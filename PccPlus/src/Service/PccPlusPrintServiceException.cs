/*
 * Carries a numeric error code along with the message. The request classes here throw negative
 * codes such as -1, -8, -9 and -12.
 */
using System;

namespace PccPlus.Service
{
    public class PccPlusPrintServiceException : Exception
    {
        private int m_errorCode;

        public PccPlusPrintServiceException(string aMessage, int errorCode) : base(aMessage)
        {
            m_errorCode = errorCode;
        }

        public int ErrorCode()
        {
            return m_errorCode;
        }
    }
}
