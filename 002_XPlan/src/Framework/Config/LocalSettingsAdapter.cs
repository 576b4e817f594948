/*
 * Stores and reads per-user settings as named values under HKEY_CURRENT_USER\Software\<application
 * name>, optionally inside a named subkey passed as "folder". Each getter and setter opens the
 * Software key, then the application key, then the folder key if one is given, all with
 * CreateSubKey, and closes them in reverse order before returning. Because of CreateSubKey, even a
 * read creates any keys that are missing. Booleans, floats and dates are stored as strings and
 * parsed back, while integers are stored as DWORD values, so a value must be read with the getter
 * that matches the setter that wrote it.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Framework.Config
{
    public class LocalSettingsAdapter
    {
        /// <summary>
        /// Key directly under HKEY_CURRENT_USER; the application key is created below it.
        /// </summary>
        public const string ParentKey = @"Software";

        /// <summary>
        /// Name of the subkey under Software that holds this adapter's values; it is set once in
        /// the constructor and never changes.
        /// </summary>
        private string appName;

        public LocalSettingsAdapter(string appName)
        {
            // An empty name is rejected as well as null, so every key path has an application
            // part.
            if (string.IsNullOrEmpty(appName))
                throw new ArgumentNullException("Application name for registry is not provided.");

            this.appName = appName;
        }

        #region Getters

        /// <summary>
        /// The `as string` cast gives null both when the value is missing and when it is not a
        /// string, for example a DWORD written by SetInteger.
        /// </summary>
        public string GetString(string key, string folder = null)
        {
            // CreateSubKey opens the key if it exists and creates it otherwise, so reading a
            // setting can leave new empty keys behind.
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(LocalSettingsAdapter.ParentKey);
            RegistryKey child = parent.CreateSubKey(this.appName);

            string value;
            if (folder != null)
            {
                RegistryKey registryKey = child.CreateSubKey(folder);
                value = registryKey.GetValue(key) as string;
                registryKey.Close();
            }
            else
                value = child.GetValue(key) as string;

            child.Close();
            parent.Close();

            return value;
        }

        /// <summary>
        /// Reads through GetString. A missing value gives null, "true" in any letter case gives
        /// true, and any other text, such as "False" or "yes", gives false.
        /// </summary>
        public bool? GetBoolean(string key, string folder = null)
        {
            string value = this.GetString(key, folder);

            if (value == null)
                return null;

            // The ignore-case flag lets this match the "True" that SetBoolean writes.
            if (string.Compare(value, "true", true) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Only a DWORD value unboxes to int. A value stored as a string or as a QWORD (which boxes
        /// as long) gives null rather than an exception.
        /// </summary>
        public int? GetInteger(string key, string folder = null)
        {
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(LocalSettingsAdapter.ParentKey);
            RegistryKey child = parent.CreateSubKey(this.appName);

            int? value;
            if (folder != null)
            {
                RegistryKey registryKey = child.CreateSubKey(folder);
                value = registryKey.GetValue(key) as int?;
                registryKey.Close();
            }
            else
                value = child.GetValue(key) as int?;

            child.Close();
            parent.Close();

            return value;
        }

        /// <summary>
        /// Parses with the invariant culture to match SetFloat, so a stored "1.5" reads as 1.5
        /// whatever the user's locale. A missing or non-numeric value gives null.
        /// </summary>
        public float? GetFloat(string key, string folder = null)
        {
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(LocalSettingsAdapter.ParentKey);
            RegistryKey child = parent.CreateSubKey(this.appName);

            float floatResult;
            float? value;

            if (folder != null)
            {
                RegistryKey registryKey = child.CreateSubKey(folder);

                // TryParse returns false for a null string, so a missing value ends up as null.
                if (float.TryParse(registryKey.GetValue(key) as string, NumberStyles.Float, CultureInfo.InvariantCulture, out floatResult))
                    value = floatResult;
                else
                    value = null;

                registryKey.Close();
            }
            else if (float.TryParse(child.GetValue(key) as string, NumberStyles.Float, CultureInfo.InvariantCulture, out floatResult))
                value = floatResult;
            else
                value = null;

            child.Close();
            parent.Close();

            return value;
        }

        /// <summary>
        /// Parses with DateTime.TryParse and the current culture. A missing value, or text that
        /// cannot be parsed, gives null.
        /// </summary>
        public DateTime? GetDateTime(string key, string folder = null)
        {
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(LocalSettingsAdapter.ParentKey);
            RegistryKey child = parent.CreateSubKey(this.appName);

            DateTime datetimeResult;
            DateTime? value;

            if (folder != null)
            {
                RegistryKey registryKey = child.CreateSubKey(folder);

                if (DateTime.TryParse(registryKey.GetValue(key) as string, out datetimeResult))
                    value = datetimeResult;
                else
                    value = null;

                registryKey.Close();
            }
            else if (DateTime.TryParse(child.GetValue(key) as string, out datetimeResult))
                value = datetimeResult;
            else
                value = null;

            child.Close();
            parent.Close();

            return value;
        }

        #endregion

        #region Setters

        /// <summary>
        /// Writes as REG_SZ and replaces any existing value of that name, whatever its kind.
        /// </summary>
        public void SetString(string key, string value, string folder = null)
        {
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(LocalSettingsAdapter.ParentKey);
            RegistryKey child = parent.CreateSubKey(this.appName);

            if (folder != null)
            {
                RegistryKey subFolder = child.CreateSubKey(folder);
                subFolder.SetValue(key, value, RegistryValueKind.String);
                subFolder.Close();
            }
            else
                child.SetValue(key, value, RegistryValueKind.String);

            child.Close();
            parent.Close();
        }

        /// <summary>
        /// Stores the text "True" or "False" so that GetBoolean's case-insensitive compare reads it
        /// back.
        /// </summary>
        public void SetBoolean(string key, bool value, string folder = null)
        {
            if (value)
                this.SetString(key, "True", folder);
            else
                this.SetString(key, "False", folder);
        }

        /// <summary>
        /// Stored as a DWORD, which is the only kind GetInteger accepts; GetString on the same name
        /// returns null.
        /// </summary>
        public void SetInteger(string key, int value, string folder = null)
        {
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(LocalSettingsAdapter.ParentKey);
            RegistryKey child = parent.CreateSubKey(this.appName);

            if (folder != null)
            {
                RegistryKey subFolder = child.CreateSubKey(folder);
                subFolder.SetValue(key, value, RegistryValueKind.DWord);
                subFolder.Close();
            }
            else
                child.SetValue(key, value, RegistryValueKind.DWord);

            child.Close();
            parent.Close();
        }

        /// <summary>
        /// Written with the invariant culture, so 1.5f is stored as "1.5" even in locales that use
        /// a comma as the decimal separator; GetFloat parses it the same way.
        /// </summary>
        public void SetFloat(string key, float value, string folder = null)
        {
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(LocalSettingsAdapter.ParentKey);
            RegistryKey child = parent.CreateSubKey(this.appName);

            if (folder != null)
            {
                RegistryKey subFolder = child.CreateSubKey(folder);
                subFolder.SetValue(key, value.ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
                subFolder.Close();
            }
            else
                child.SetValue(key, value.ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);

            child.Close();
            parent.Close();
        }

        /// <summary>
        /// The format keeps whole seconds only. Fractions of a second and the DateTime kind or
        /// offset are not stored.
        /// </summary>
        public void SetDateTime(string key, DateTime value, string folder = null)
        {
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(LocalSettingsAdapter.ParentKey);
            RegistryKey child = parent.CreateSubKey(this.appName);

            if (folder != null)
            {
                RegistryKey subFolder = child.CreateSubKey(folder);
                subFolder.SetValue(key, value.ToString("yyyy-MM-dd HH:mm:ss"), RegistryValueKind.String);
                subFolder.Close();
            }
            else
                child.SetValue(key, value.ToString("yyyy-MM-dd HH:mm:ss"), RegistryValueKind.String);

            child.Close();
            parent.Close();
        }

        /// <summary>
        /// Only the date part is kept, so GetDateTime returns this value with a time of midnight.
        /// </summary>
        public void SetDate(string key, DateTime value, string folder = null)
        {
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(LocalSettingsAdapter.ParentKey);
            RegistryKey child = parent.CreateSubKey(this.appName);

            if (folder != null)
            {
                RegistryKey subFolder = child.CreateSubKey(folder);
                subFolder.SetValue(key, value.ToString("yyyy-MM-dd"), RegistryValueKind.String);
                subFolder.Close();
            }
            else
                child.SetValue(key, value.ToString("yyyy-MM-dd"), RegistryValueKind.String);

            child.Close();
            parent.Close();
        }

        /// <summary>
        /// DeleteValue with throwOnMissingValue false makes removing an absent value do nothing.
        /// The folder key is still created if it is missing.
        /// </summary>
        public void Remove(string key, string folder = null)
        {
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(LocalSettingsAdapter.ParentKey);
            RegistryKey child = parent.CreateSubKey(this.appName);

            if (folder != null)
            {
                RegistryKey subFolder = child.CreateSubKey(folder);
                subFolder.DeleteValue(key, false);
                subFolder.Close();
            }
            else
                child.DeleteValue(key, false);

            child.Close();
            parent.Close();
        }

        #endregion
    }
}
