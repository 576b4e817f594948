/*
 * Bit flags for license groups; All combines the four bits, 0x000F.
 */
using System;

namespace License
{
  [Flags]
  public enum LicenseGroup
  {
    None = 0x0000,
    Public = 0x0001,
    Internal = 0x0002,
    Test = 0x0004,
    Beta = 0x0008,

    All = Public + Internal + Test + Beta
  }
}
