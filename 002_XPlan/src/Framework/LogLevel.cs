namespace Framework
{
  /// <summary>
  /// Represents log levels - combination of output verbosity and diagnostic support.
  /// </summary>
  public enum LogLevel
  {
    /// <summary>
    /// No logging.
    /// </summary>
    Off = 0,

    /// <summary>
    /// Fatal errors might be helpful for both users and support.
    /// </summary>
    Critical = 1,

    /// <summary>
    /// Everything that can be signalled even without getting knowledge about the system.
    /// </summary>
    Alarm = 2,

    /// <summary>
    /// Important events that provide very basic information about the other system components.
    /// </summary>
    Essential = 3,

    /// <summary>
    /// Information on events that are relatively frequent, but might be interesting and important.
    /// </summary>
    Standard = 4,

    /// <summary>
    /// Extended information about the system environment and the application operation.
    /// </summary>
    Tech = 5,

    /// <summary>
    /// Events that are relevant when performing services (support) on the system.
    /// </summary>
    Service = 6,

    /// <summary>
    /// Events meant for debugging process - detailed execution steps.
    /// </summary>
    Debug = 7,

    /// <summary>
    /// Event meant for debugging process - messages, data transfers, interactions.
    /// </summary>
    Trace = 8,

    /// <summary>
    /// Logging of all possible important events and complete system state.
    /// </summary>
    Full = 9,
  }

  /// <summary>
  /// Represents log message types.
  /// </summary>
  public enum LogType
  {
    /// <summary>
    /// Anomaly is 0, so an unset LogType field reads as Anomaly.
    /// </summary>
    Anomaly = 0,
    Error = 1,
    Warning = 2,
    Info = 3,
  }
}
