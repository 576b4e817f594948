namespace License
{
  /// <summary>
  /// Represents the license format types.
  /// </summary>
  public enum LicenseEncodeType
  {
    /// <summary>
    /// The Type 1 encoding.
    /// License format consist of the hexadecimal digits. 
    /// </summary>
    Type1 = 1,

    /// <summary>
    /// The Type 2 encoding.
    /// License format consist of the alphabetic or hexadecimal digits with suggested separator character. 
    /// </summary>
    Type2 = 2,
  }

  /// <summary>
  /// Represents the scramble types.
  /// </summary>
  public enum ScrambleType
  {
    /// <summary>
    /// Unlike the other license enums, this one starts at 0, so its default value is Type1.
    /// </summary>
    Type1 = 0,
    Type2 = 1,
    Type3 = 2,
  }

  /// <summary>
  /// Enumerates supported license product identifiers.
  /// </summary>
  public enum LicenseProduct
  {
    /// <summary>
    /// X-Plan 1
    /// </summary>
    XPlan1 = 1,

    /// <summary>
    /// X-Plan 2
    /// </summary>
    XPlan2 = 2
  }

  /// <summary>
  /// Enumerates supported license types.
  /// </summary>
  public enum LicenseType
  {
    /// <summary>
    /// Starts at 1, so a default value of 0 matches no listed type.
    /// </summary>
    OneTimePlus = 1,
    OneTime = 2,
    Evaluation = 3,
    Demo = 4
  }
}
