/*
 * Assigns numeric log ids in ranges by area. The LogId values mark the start of each range. Each
 * detail enum begins with a Generic value equal to its range start, followed by specific ids, so a
 * number tells its area: FileNotFound is 2001, inside the FileSystem range that starts at 2000.
 */
namespace Framework
{
  /// <summary>
  /// Defines specific types of log messages.
  /// </summary>
  public enum LogId
  {
    Generic = 0,

    #region Range: Generic Code Flow 100..299
    Generic_CodeFlow = 100,
    #endregion

    #region Range: Generic Application Configuration 300..999
    Generic_AppConfig = 300,
    #endregion

    #region Range: System Hardware: 1000..1099
    Generic_Hardware = 1000,
    #endregion

    #region Range: System OS 1100..1999
    Generic_Os = 1100,
    #endregion

    #region Range: FileSystem 2000..2999
    Generic_FileSystem = 2000,
    #endregion

    #region Range: License 3000..39999
    Generic_License = 3000,
    #endregion
  }


  /// <summary>
  /// Generic has the same number, 300, as LogId.Generic_AppConfig.
  /// </summary>
  public enum LogId_AppConfig
  {
    Generic = 300,
    Parameter = 301,
  }

  /// <summary>
  /// Code-flow ids run consecutively from 101 to 109 above the shared Generic value 100.
  /// </summary>
  public enum LogId_CodeFlow
  {
    Generic = 100,
    AppBegin = 101,
    AppEnd = 102,
    ActivityBegin = 103,
    ActivityStep = 104,
    ActivityEnd = 105,
    InvalidArgument = 106,
    UserCancel = 107,
    UserConfirmation = 108,
    MessageTrace = 109,
  }

  public enum LogId_Hardware
  {
    Generic = 1000,
    DeviceId = 1001,
    InsufficientMemory = 1002,
  }

  public enum LogId_FileSystem
  {
    Generic = 2000,
    FileNotFound = 2001,
    DirectoryNotFound = 2002,
    DiskNotFound = 2003,
    InsufficientDiskSpace = 2004,
  }

  public enum LogId_Os
  {
    Generic = 1100,
    OsVersion = 1101,
  }

  /// <summary>
  /// Ids 3002 to 3006 split license rejection by the check that failed.
  /// </summary>
  public enum LogId_License
  {
    Generic = 3000,
    UserCancel = 3001,
    InvalidLicense = 3002,
    InvalidLicenseForProduct = 3003,
    InvalidLicenseForPrivateId = 3004,
    InvalidLicenseForExpiry = 3005,
    InvalidLicenseForType = 3006,
  }
}
