/*
 * Decides what the program may do based on an optional license key. A key is decoded from local
 * settings or from user input, validated, and kept in memory. Without a key, evaluation rules
 * apply. Expiry dates are anchored to a demo start taken from the creation time of the
 * executable's folder. CheckRead, CheckWrite and CheckAdd turn those dates and the item limit into
 * exceptions for callers.
 */
using Common;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

using License;

namespace XPlan
{
    internal class LicenseManager
    {

        #region Review these definitions

        /// <summary>
        /// Item cap when no key is loaded. CheckAdd refuses an add once the count reaches this
        /// number.
        /// </summary>
        public const int EvaluationItems = 100;
        /// <summary>
        /// Number of days after the demo start that an unlicensed install stays fully usable.
        /// </summary>
        public const int EvaluationDays = 15;
        
        /// <summary>
        /// Grace days after expiry during which data stays readable, either with no key or with an
        /// Evaluation key.
        /// </summary>
        public const int EvaluationReadOnlyDays = 7;

        #endregion



        #region Private Fields

        private License.LicenseProduct licenseProduct;
        /// <summary>
        /// Null means no validated key is loaded. Most queries then fall back to evaluation values.
        /// </summary>
        private LicenseKey license;

        #endregion


        #region Public Methods

        public LicenseManager(License.LicenseProduct product)
        {
            this.licenseProduct = product;
            this.license = null;
            
            // Runs on every construction, so the stored demo start is aligned with the folder date
            // before any expiry query.
            InitDemoStart();
        }

        public void LoadLicence()
        {
            string strLicense = LocalSettings.License;
            if (!String.IsNullOrEmpty(strLicense))
            {
                LicenseKey lic = new LicenseKey();
                lic.Decode(strLicense);

                // A stored key must match this machine's id. If the check throws, the key is not
                // kept and the exception reaches the caller.
                CheckKey(lic, ignorePrivateID: false);

                license = lic;
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException at the first failing rule, and each rule logs its own
        /// code. The product must be XPlan1 or XPlan2. The machine id must match unless
        /// ignorePrivateID is set. Evaluation and Demo keys need an expiry. The type must be one of
        /// the four known types.
        /// </summary>
        public void CheckKey(LicenseKey key, bool ignorePrivateID)
        {
            if (key.Product != (byte)LicenseProduct.XPlan1 && key.Product != (byte)LicenseProduct.XPlan2)
            {
                Main.Log.Log(Framework.LogType.Error, 3003, Framework.LogLevel.Debug, "Invalid license.");
                throw new ArgumentOutOfRangeException("Invalid license.");
            }

            if (!ignorePrivateID && !Common.Common.Equals(GetPrivateID(), key.privateID))
            {
                Main.Log.Log(Framework.LogType.Error, 3004, Framework.LogLevel.Debug, "Invalid license.");
                throw new ArgumentOutOfRangeException("Invalid license.");
            }

            if ((key.Type == LicenseType.Evaluation) || (key.Type == LicenseType.Demo))
            {
                if (key.Expiry == null)
                {
                    Main.Log.Log(Framework.LogType.Error, 3005, Framework.LogLevel.Debug, "Invalid license.");
                    throw new ArgumentOutOfRangeException("Invalid license.");
                }
            }

            if ((key.Type != LicenseType.OneTimePlus) && (key.Type != LicenseType.OneTime) && (key.Type != LicenseType.Evaluation) && (key.Type != LicenseType.Demo))
            {
                Main.Log.Log(Framework.LogType.Error, 3006, Framework.LogLevel.Debug, "Invalid license.");
                throw new ArgumentOutOfRangeException("Invalid license.");
            }
        }

        public void SetLicenseKey(string key)
        {
            LicenseKey lic = new LicenseKey();
            lic.Decode(key);

            // A user-entered key is checked without the machine id. It is then bound to this
            // machine by overwriting privateID before it is encoded and saved, so later
            // LoadLicence calls pass the id check.
            CheckKey(lic, ignorePrivateID: true);

            lic.privateID = GetPrivateID();
            LocalSettings.License = lic.Encode(LicenseEncodeType.Type2);

            license = lic;
        }

        /// <summary>
        /// Builds the machine id. Each serial is trimmed, then padded with spaces or cut to exactly
        /// 10 ASCII characters, so "AB" becomes "AB" plus eight spaces. The two results are
        /// converted to bool arrays and combined with Common.Xor.
        /// </summary>
        protected bool[] GetPrivateID()
        {
            string p1 = WmiHelper.BaseBoardSerialNumber.Trim();
            string p2 = WmiHelper.DiskDrive0SerialNumber.Trim();

            byte[] p1Bytes = Encoding.ASCII.GetBytes(p1.PadRight(10).Substring(0, 10));
            byte[] p2Bytes = Encoding.ASCII.GetBytes(p2.PadRight(10).Substring(0, 10));

            return Common.Common.Xor(Common.Common.ToBoolArray(p1Bytes), Common.Common.ToBoolArray(p2Bytes));
        }

        public UpgradeFilter GetUpgradeFilter()
        {
            // With no key, upgrades are filtered as for a Demo license in the Public group.
            return new UpgradeFilter(license == null ? LicenseType.Demo : license.Type, GetExpiryDate(), GetGroup());
        }

        public void RemoveLicenseKey()
        {
            LocalSettings.License = null;
            this.license = null;
        }

        public bool HasLicense()
        {
            return (license != null);
        }

        public string GetLicenseName()
        {
            // With no key, the name is "Evaluation", which matches the fallback values used
            // elsewhere.
            if (license == null)
                return "Evaluation";
            else if (license.Type == LicenseType.OneTimePlus)
                return "One time plus";
            else if (license.Type == LicenseType.OneTime)
                return "One time";
            else if (license.Type == LicenseType.Evaluation)
                return "Evaluation";
            else if (license.Type == LicenseType.Demo)
                return "Demo";
            else
            {
                Main.Log.Log(Framework.LogType.Error, 3006, Framework.LogLevel.Debug, "Invalid license type.");
                throw new ArgumentOutOfRangeException("Invalid license.");
            }
        }

        public bool IsExpired()
        {
            DateTime? lastDate = GetExpiryDate();
            if (lastDate == null)
                return false;

            // The expiry day itself still counts as valid, so the license is expired only from the
            // next day. A null expiry never expires.
            return DateTime.Now.Date > lastDate.Value.Date;
        }

        public bool CanWriteAfterExpiry()
        {
            // Always returns false, so IsWriteExpired gives the same answer as IsExpired and
            // writing stops the day after expiry.
            return false;
        }

        public bool IsWriteExpired()
        {
            DateTime? lastDate = GetExpiryDate();
            if (lastDate == null)
                return false;

            return (DateTime.Now.Date > lastDate.Value.Date) && !CanWriteAfterExpiry();
        }

        /// <summary>
        /// Read grace by type: no key or Evaluation gets EvaluationReadOnlyDays, and Demo gets 0.
        /// Other types get int.MaxValue, which callers treat as unlimited.
        /// </summary>
        public int ReadDaysAfterExpiry()
        {
            if (license == null)
                return EvaluationReadOnlyDays;
            else if (license.Type == LicenseType.Demo)
                return 0;
            else if (license.Type == LicenseType.Evaluation)
                return EvaluationReadOnlyDays;
            else 
                return int.MaxValue;
        }

        public bool IsReadExpired()
        {
            DateTime? lastDate = GetExpiryDate();
            if (lastDate == null)
                return false;

            // int.MaxValue is tested first because AddDays with it would go past DateTime.MaxValue
            // and throw. Example: expiry on day 10 with 7 grace days means reading is refused from
            // day 18.
            if (ReadDaysAfterExpiry() < int.MaxValue)
                return (DateTime.Now.Date > lastDate.Value.Date.AddDays(ReadDaysAfterExpiry()));
            else
                return false;
        }

        /// <summary>
        /// Returns DateTime.MinValue when the folder date lies in the future or nothing is stored.
        /// That puts an unlicensed expiry far in the past, so evaluation counts as expired.
        /// Otherwise it returns the later of the stored date and the folder date.
        /// </summary>
        protected DateTime GetDemoStart()
        {
            DateTime? storedStart = LocalSettings.DemoStart;
            DateTime executableStart = GetExeFolderCreationTime();

            if (executableStart.Date > DateTime.Now.Date)
                return DateTime.MinValue.Date;

            if (storedStart == null)
                return DateTime.MinValue.Date;

            if (storedStart.Value < executableStart)
                return executableStart;
            else
                return storedStart.Value;
        }

        protected void InitDemoStart()
        {
            DateTime? storedStart = LocalSettings.DemoStart;
            DateTime executableStart = GetExeFolderCreationTime();

            if (executableStart.Date > DateTime.Now.Date)
                return;

            // Overwrites the stored start whenever its day differs from the folder's creation day,
            // so the folder date wins. A folder dated in the future leaves the setting untouched.
            if ((storedStart == null) || (storedStart.Value.Date != executableStart.Date))
            {
                 LocalSettings.DemoStart = executableStart.Date;
            }
        }

        protected DateTime GetExeFolderCreationTime()
        {
            return System.IO.Directory.GetCreationTime(
                Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
        }

        /// <summary>
        /// With no key, the expiry is demo start plus EvaluationDays; for example, a start on day 1
        /// gives day 16. A key without an expiry never expires. Otherwise the key's expiry computes
        /// the date from the demo start.
        /// </summary>
        public DateTime? GetExpiryDate()
        {
            if (license == null)
                return (GetDemoStart().Date.AddDays(EvaluationDays));

            if (license.Expiry == null)
                return null;

            return license.Expiry.GetExpiryDate(GetDemoStart());
        }

        protected DateTime? GetReadExpiryDate()
        {
            DateTime? lastDate = GetExpiryDate();
            if (lastDate == null)
                return null;

            // int.MaxValue means reading never expires, so the result is null instead of an
            // overflowing date.
            if (ReadDaysAfterExpiry() < int.MaxValue)
                return lastDate.Value.AddDays(ReadDaysAfterExpiry());
            else
                return null;
        }

        public int? GetRemainingDays()
        {
            DateTime? lastDate = GetExpiryDate();
            if (lastDate != null)
                return Math.Max(0, (int)lastDate.Value.Subtract(DateTime.Now.Date).TotalDays);

            return null;
        }

        public int? GetReadRemainingDays()
        {
            DateTime? lastDate = GetReadExpiryDate();
            if (lastDate != null)
                return Math.Max(0, (int)lastDate.Value.Subtract(DateTime.Now.Date).TotalDays);

            return null;
        }

        public void CheckRead()
        {
            if (IsReadExpired())
            {
                if (HasLicense())
                    throw new Exception("License is expired.");
                else
                    throw new Exception("Evaluation period expired.");
            }
        }

        public void CheckWrite()
        {
            // Read expiry is tested first, so when both apply the message reports full expiry
            // rather than read-only mode.
            if (IsReadExpired())
            {
                if (HasLicense())
                    throw new Exception("License is expired.");
                else
                    throw new Exception("Evaluation period expired.");
            }
            if (IsWriteExpired())
            {
                if (HasLicense())
                    throw new Exception("License is expired (now in read-only mode).");
                else
                    throw new Exception("Evaluation period expired (now in read-only mode).");
            }
        }

        public int GetMaxItems()
        {
            return license == null ? EvaluationItems : license.MaxItems;
        }

        public LicenseGroup GetGroup()
        {
            return license == null ? LicenseGroup.Public : license.Group;
        }

        public void CheckAdd(int currentItemsNumber)
        {
            int maxItems = GetMaxItems();
            // A limit of 0 or less means unlimited. Otherwise an add is refused once the count
            // reaches the limit; for example, 100 existing items with no key throws.
            if (maxItems > 0)
            {
                if (currentItemsNumber >= maxItems)
                    throw new Exception("The limit of maximum items (" + maxItems + ") has been reached.");
            }
        }

        public string GetExpiryDateString()
        {
            DateTime? lastDate = GetExpiryDate();
            // The fixed en-US format keeps month names independent of the user's culture. Returns
            // an empty string when the license never expires.
            return (lastDate != null) ? lastDate.Value.ToString("dd MMM yyyy", new CultureInfo("en-US").DateTimeFormat) : "";
        }

        #endregion
    }
}
