/*
 * Defines the exception the cryptography code throws, which carries a CryptoErrors code, and a
 * subclass fixed to KeyMissing.
 */
using System;

namespace XPlan.Cryptography
{
  public class CryptoException : System.ApplicationException
  {
    public CryptoErrors ErrorCode;

    public CryptoException(CryptoErrors error)
    {
      ErrorCode = error;
    }
  }

  public class CryptoKeyMissingException : CryptoException
  {
    public CryptoKeyMissingException() : base(CryptoErrors.KeyMissing)
    {

    }
  }
}
