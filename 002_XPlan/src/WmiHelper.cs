/*
 * Reads single hardware identifiers through WMI by taking the first instance of a class whose
 * requested property can be read, optionally limited to instances whose other property contains a
 * given text. Each property access runs a fresh enumeration and returns an empty string when no
 * instance matches.
 */
using System;
using System.Management;
using Common;

namespace XPlan
{
  public class WmiHelper
  {
    #region Methods

    /// <summary>
    /// An instance whose property is missing or null throws inside the try and is skipped, so the
    /// next instance is tried.
    /// </summary>
    private static String GetId(String wmiClass, String wmiProperty, String conditionalProperty = "", String conditionalPropertyValue = "")
    {
      var result = "";
      var wmiMgmtClass = new ManagementClass(wmiClass);
      foreach (ManagementObject wmiManagementObject in wmiMgmtClass.GetInstances())
      {
        try
        {
          // With no condition, the first readable instance wins; otherwise the condition is a
          // case-insensitive substring test in the current culture.
          if (String.IsNullOrEmpty(conditionalProperty) || wmiManagementObject[conditionalProperty].ToString().Contains(conditionalPropertyValue, StringComparison.CurrentCultureIgnoreCase))
          {
            result = wmiManagementObject[wmiProperty].ToString();
            break;
          }
        }
        catch { }
      }
      return result;
    }

    public static String ProcessorUniqueId
    {
      get { return WmiHelper.GetId("Win32_Processor", "UniqueId"); }
    }
    public static String ProcessorId
    {
      get { return WmiHelper.GetId("Win32_Processor", "ProcessorId"); }
    }
    public static String BiosSerialNumber
    {
      get { return WmiHelper.GetId("Win32_BIOS", "SerialNumber"); }
    }
    public static String BaseBoardSerialNumber
    {
      get { return WmiHelper.GetId("Win32_BaseBoard", "SerialNumber"); }
    }
    public static String DiskDrive0SerialNumber
    {
      // Takes the first disk drive whose DeviceId contains "PHYSICALDRIVE0".
      get { return WmiHelper.GetId("Win32_DiskDrive", "SerialNumber", "DeviceId", "PHYSICALDRIVE0"); }
    }

    #endregion
  }
}
