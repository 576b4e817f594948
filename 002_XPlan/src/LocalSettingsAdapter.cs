/*
 * Reads and writes per-user values under HKEY_CURRENT_USER\Software, in a key named by appName,
 * optionally inside a subkey named by the folder argument. Every accessor opens Software, then the
 * app key, then the optional folder key, does one value operation, and closes the keys innermost
 * first, so no handle is kept between calls. Booleans, floats and dates are stored as strings and
 * parsed back on read, while integers are stored as DWORD values. Keys are opened with
 * CreateSubKey, so even a read or a removal creates any missing key.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace XPlan
{
  public class LocalSettingsAdapter
  {
    #region Members

    /// <summary>
    /// Name of the key under Software that holds every value; changing it points all reads and
    /// writes at a different, possibly empty, key.
    /// </summary>
    private String appName = "XPlan";

    #endregion

    #region Methods

    /// <summary>
    /// Returns null when the value is absent or is not a string, for example a DWORD written by
    /// SetInteger, because the as cast yields null.
    /// </summary>
    public String GetString(String key, String folder = null)
    {
      var softwareKey = Registry.CurrentUser.CreateSubKey("Software");
      var appKey = softwareKey.CreateSubKey(this.appName);

      String result;
      if (folder != null)
      {
        RegistryKey subKey = appKey.CreateSubKey(folder);
        result = subKey.GetValue(key) as String;

        subKey.Close();
      }
      else
      {
        result = appKey.GetValue(key) as String;
      }

      appKey.Close();
      softwareKey.Close();

      return result;
    }
    public Boolean? GetBoolean(String key, String folder = null)
    {
      var value = this.GetString(key, folder);
      if (value == null)
        return null;

      // The comparison ignores case, so "True" written by SetBoolean reads back as true; any other
      // text, such as "yes" or "1", gives false rather than null.
      return string.Compare(value, "true", true) == 0;
    }
    /// <summary>
    /// The as Int32? cast succeeds only when the registry returns a boxed Int32, as it does for a
    /// DWORD; a string value such as "42" yields null and is not parsed.
    /// </summary>
    public Int32? GetInteger(String key, String folder = null)
    {
      var softwareKey = Registry.CurrentUser.CreateSubKey("Software");
      var appKey = softwareKey.CreateSubKey(this.appName);

      Int32? result;
      if (folder != null)
      {
        RegistryKey subKey = appKey.CreateSubKey(folder);
        result = subKey.GetValue(key) as Int32?;

        subKey.Close();
      }
      else
      {
        result = appKey.GetValue(key) as Int32?;
      }

      appKey.Close();
      softwareKey.Close();

      return result;
    }
    /// <summary>
    /// Parsing with the invariant culture matches SetFloat, so "1.5" reads back as 1.5 whatever the
    /// user's decimal separator; a missing value passes null to TryParse, which fails and gives
    /// null.
    /// </summary>
    public Single? GetFloat(String key, String folder = null)
    {
      var softwareKey = Registry.CurrentUser.CreateSubKey("Software");
      var appKey = softwareKey.CreateSubKey(this.appName);

      Single result;
      Single? value;
      if (folder != null)
      {
        RegistryKey subKey = appKey.CreateSubKey(folder);
        if (Single.TryParse(subKey.GetValue(key) as String, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
        {
          value = result;
        }
        else
        {
          value = null;
        }

        subKey.Close();
      }
      else
      {
        if (Single.TryParse(appKey.GetValue(key) as String, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
        {
          value = result;
        }
        else
        {
          value = null;
        }
      }

      appKey.Close();
      softwareKey.Close();

      return value;
    }
    public DateTime? GetDateTime(String key, String folder = null)
    {
      var softwareKey = Registry.CurrentUser.CreateSubKey("Software");
      var appKey = softwareKey.CreateSubKey(this.appName);

      DateTime result;
      DateTime? value;
      if (folder != null)
      {
        RegistryKey subKey = appKey.CreateSubKey(folder);
        // TryParse uses the current culture; a missing or unparsable value yields null.
        if (DateTime.TryParse(subKey.GetValue(key) as String, out result))
        {
          value = result;
        }
        else
        {
          value = null;
        }

        subKey.Close();
      }
      else
      {
        if (DateTime.TryParse(appKey.GetValue(key) as String, out result))
        {
          value = result;
        }
        else
        {
          value = null;
        }
      }

      appKey.Close();
      softwareKey.Close();

      return value;
    }

    /// <summary>
    /// Always writes a REG_SZ value, replacing any existing value of the same name whatever its
    /// kind.
    /// </summary>
    public void SetString(String key, String value, String folder = null)
    {
      var softwareKey = Registry.CurrentUser.CreateSubKey("Software");
      var appKey = softwareKey.CreateSubKey(this.appName);

      if (folder != null)
      {
        RegistryKey subKey = appKey.CreateSubKey(folder);
        subKey.SetValue(key, value, RegistryValueKind.String);
        subKey.Close();
      }
      else
      {
        appKey.SetValue(key, value, RegistryValueKind.String);
      }

      appKey.Close();
      softwareKey.Close();
    }
    /// <summary>
    /// Stores the text "True" or "False", which GetBoolean reads back case-insensitively.
    /// </summary>
    public void SetBoolean(String key, Boolean value, String folder = null)
    {
      if (value)
      {
        this.SetString(key, "True", folder);
      }
      else
      {
        this.SetString(key, "False", folder);
      }
    }
    /// <summary>
    /// Stored as a DWORD so that GetInteger's cast gets an Int32 back; GetString on the same key
    /// returns null.
    /// </summary>
    public void SetInteger(String key, Int32 value, String folder = null)
    {
      var softwareKey = Registry.CurrentUser.CreateSubKey("Software");
      var appKey = softwareKey.CreateSubKey(this.appName);

      if (folder != null)
      {
        RegistryKey subKey = appKey.CreateSubKey(folder);
        subKey.SetValue(key, value, RegistryValueKind.DWord);
        subKey.Close();
      }
      else
      {
        appKey.SetValue(key, value, RegistryValueKind.DWord);
      }

      appKey.Close();
      softwareKey.Close();
    }
    public void SetFloat(String key, Single value, String folder = null)
    {
      var softwareKey = Registry.CurrentUser.CreateSubKey("Software");
      var appKey = softwareKey.CreateSubKey(this.appName);

      if (folder != null)
      {
        RegistryKey subKey = appKey.CreateSubKey(folder);
        // The invariant culture keeps "." as the decimal separator, matching the parse in
        // GetFloat.
        subKey.SetValue(key, value.ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
        subKey.Close();
      }
      else
      {
        appKey.SetValue(key, value.ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
      }

      appKey.Close();
      softwareKey.Close();
    }
    public void SetDateTime(String key, DateTime value, String folder = null)
    {
      var softwareKey = Registry.CurrentUser.CreateSubKey("Software");
      var appKey = softwareKey.CreateSubKey(this.appName);

      if (folder != null)
      {
        RegistryKey subKey = appKey.CreateSubKey(folder);
        // Fixed 24-hour pattern with no time zone and no fractional seconds, so milliseconds are
        // lost on a round trip.
        subKey.SetValue(key, value.ToString("yyyy-MM-dd HH:mm:ss"), RegistryValueKind.String);
        subKey.Close();
      }
      else
      {
        appKey.SetValue(key, value.ToString("yyyy-MM-dd HH:mm:ss"), RegistryValueKind.String);
      }

      appKey.Close();
      softwareKey.Close();
    }
    /// <summary>
    /// Same storage as SetDateTime with the time part dropped, so a read returns midnight of that
    /// day.
    /// </summary>
    public void SetDate(String key, DateTime value, String folder = null)
    {
      var softwareKey = Registry.CurrentUser.CreateSubKey("Software");
      var appKey = softwareKey.CreateSubKey(this.appName);

      if (folder != null)
      {
        RegistryKey subKey = appKey.CreateSubKey(folder);
        subKey.SetValue(key, value.ToString("yyyy-MM-dd"), RegistryValueKind.String);
        subKey.Close();
      }
      else
      {
        appKey.SetValue(key, value.ToString("yyyy-MM-dd"), RegistryValueKind.String);
      }

      appKey.Close();
      softwareKey.Close();
    }

    public void Remove(String key, String folder = null)
    {
      var softwareKey = Registry.CurrentUser.CreateSubKey("Software");
      var appKey = softwareKey.CreateSubKey(this.appName);

      if (folder != null)
      {
        var subKey = appKey.CreateSubKey(folder);
        // The false argument makes removing an absent value a no-op instead of an exception.
        subKey.DeleteValue(key, false);
        subKey.Close();
      }
      else
      {
        appKey.DeleteValue(key, false);
      }

      appKey.Close();
      softwareKey.Close();
    }

    #endregion
  }
}
