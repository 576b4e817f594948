/*
 * Holds settings kept in the data store rather than on the machine. Static typed properties read
 * and write rows through one StoreSettingsAdapter built on Main.Db, and SaveChanges commits
 * pending edits through that same context. Client keys, the server key and the startup password
 * pass through a shared CryptoHelper: they are encrypted on write and decrypted on read. Four
 * memory caches (instance id, server key, per-client keys, external code field mode) sit beside
 * the stored values, each with a Reset method. The InstanceId, ExternalCodeField and SetClientKey
 * writers refresh their caches themselves; ServerKey's setter does not. Per-object values pass a
 * client or work item id as the adapter's object id.
 */
using System;
using System.Collections.Generic;
using XPlan.Cryptography;

namespace XPlan
{
    public class StoreSettings
    {
        /// <summary>
        /// The CriticalPriority and WarningPriority getters do not use these; they return null when
        /// nothing is stored.
        /// </summary>
        public const float DefaultCriticalPriority = 4.5F;
        public const float DefaultWarningPriority = 4F;
        /// <summary>
        /// Used by the MobileSync getter when the row is missing or holds text other than true or
        /// false.
        /// </summary>
        public const bool DefaultAllowMobileSync = true;

        /// <summary>
        /// Built in the static constructor from Main.Db, so that context must exist before any
        /// member of this class is first used. The adapter loads all settings rows at that moment.
        /// </summary>
        private static StoreSettingsAdapter settings;
        /// <summary>
        /// Every encrypted value in this class goes through this one helper, so the stored
        /// ciphertext depends on its key provider.
        /// </summary>
        private static CryptoHelper crypto = new CryptoHelper(new CustomKeyProvider(0));

        static StoreSettings()
        {
            settings = new StoreSettingsAdapter(Main.Db);
        }

        #region Caches

        /// <summary>
        /// Null means "load on next read" for each nullable cache field below.
        /// </summary>
        private static long? instanceIdCache = null;
        private static string serverKeyCache = null;
        /// <summary>
        /// Maps a client id to its decrypted key. It also remembers "" for a client with no key, so
        /// that id keeps reading as keyless until SetClientKey or ResetClientKeyCache runs.
        /// </summary>
        private static Dictionary<long, string> clientKeyCache = new Dictionary<long, string>();
        private static OptionalFieldMode? externalCodeFieldCache = null;

        public static void ResetInstanceIdCache()
        {
            instanceIdCache = null;
        }

        public static void ResetClientKeyCache()
        {
            clientKeyCache.Clear();
        }

        public static void ResetServerKeyCache()
        {
            serverKeyCache = null;
        }

        public static void ResetExternalCodeFieldCache()
        {
            externalCodeFieldCache = null;
        }

        #endregion


        /// <summary>
        /// Setters only change rows tracked by the context; nothing reaches the database until this
        /// is called.
        /// </summary>
        public static void SaveChanges()
        {
            Main.Db.SaveChanges();
        }

        /// <summary>
        /// A missing or unparsable value reads as 0, so 0 stands for "no instance id".
        /// </summary>
        public static long InstanceId
        {
            get
            {
                long? id = settings.GetLong("InstanceId");
                if (id != null)
                {
                    return id.Value;
                }
                return 0;
            }
            set
            {
                // Cleared before writing so that InstanceIdCache rereads the new id.
                ResetInstanceIdCache();
                settings.SetLong("InstanceId", value);
            }
        }

        /// <summary>
        /// Because InstanceId never returns null, the first read fixes the cached value, even when
        /// that value is 0.
        /// </summary>
        public static long InstanceIdCache
        {
            get
            {
                if (instanceIdCache == null)
                {
                    instanceIdCache = InstanceId;
                }
                return (long) instanceIdCache;
            }
        }

        /// <summary>
        /// Checks the stored ciphertext without decrypting it; an empty stored string counts as
        /// absent.
        /// </summary>
        public static bool IsClientKeyPresent(long clientId)
        {
            string result = settings.GetValue("ClientKey", clientId);
            if (string.IsNullOrEmpty(result))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Goes through the cache, so the first call per client decrypts. A client with no key gets
        /// "" cached and reads false.
        /// </summary>
        public static bool IsClientKeyPresentCache(long clientId)
        {            
            string result = GetClientKeyCache(clientId);
            if (string.IsNullOrEmpty(result))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when any ClientKey row exists, whatever its object id or value.
        /// </summary>
        public static bool HasAnyClientKey()
        {
            return settings.HasAny("ClientKey");
        }

        /// <summary>
        /// Clears the cache first so no decrypted key outlives its row. Device names are removed as
        /// well, and the removal is written only by SaveChanges.
        /// </summary>
        public static void RemoveAllClients()
        {
            ResetClientKeyCache();
            settings.RemoveAll("ClientKey");
            settings.RemoveAll("ClientDeviceName");
        }

        /// <summary>
        /// Returns "" when no key is stored; otherwise returns the decrypted text with surrounding
        /// whitespace trimmed.
        /// </summary>
        public static string GetClientKey(long clientId)
        {
            string result = settings.GetValue("ClientKey", clientId);
            if (string.IsNullOrEmpty(result))
            {
                return "";
            }
            return crypto.DecryptToString(result).Trim();
        }

        /// <summary>
        /// The first call per client decrypts and stores the result; later calls return it without
        /// touching the adapter.
        /// </summary>
        public static string GetClientKeyCache(long clientId)
        {
            string result;
            if (!clientKeyCache.TryGetValue(clientId, out result))
            {
                result = GetClientKey(clientId);
                clientKeyCache.Add(clientId, result);
            }
            return result;
        }

        /// <summary>
        /// The work item id is used as the object id; the int widens to the adapter's long?.
        /// </summary>
        public static DateTime? GetRecurrenceGoneActiveDate(int workItemId)
        {
            return settings.GetDate("RecurrenceGoneActiveDate", workItemId);
        }

        /// <summary>
        /// The adapter writes the date as yyyyMMdd text, so any time of day is lost.
        /// </summary>
        public static void SetRecurrenceGoneActiveDate(int workItemId, DateTime date)
        {
            settings.SetDate("RecurrenceGoneActiveDate", date, workItemId);
        }



        /// <summary>
        /// Removes only the RecurrenceGoneActiveDate row for this work item; it is the only
        /// work-item key written in this class.
        /// </summary>
        public static void RemoveWorkItemSettings(int workItemId)
        {
            settings.Remove("RecurrenceGoneActiveDate", workItemId);
        }

        /// <summary>
        /// A null key is stored as encrypted empty text. The cache entry is dropped so the next
        /// GetClientKeyCache call decrypts the new value.
        /// </summary>
        public static void SetClientKey(long clientId, string key) 
        {            
            string encryptedKey = crypto.EncryptToString(key ?? "");            
            clientKeyCache.Remove(clientId);
            settings.SetValue("ClientKey", encryptedKey, clientId);
        }
       
        /// <summary>
        /// Stored as plain text; SetValue replaces any earlier name for the same client.
        /// </summary>
        public static void SetClientDeviceName(long clientId, string name)
        {
            string value = name;            
            settings.SetValue("ClientDeviceName", value, clientId);
        }

        /// <summary>
        /// Returns "" when nothing is stored, and trims the stored name.
        /// </summary>
        public static string GetClientDeviceName(long clientId)
        {
            string result = settings.GetValue("ClientDeviceName", clientId);
            if (string.IsNullOrEmpty(result))
            {
                return "";
            }
            return result.Trim();
        }

        /// <summary>
        /// Checks the raw stored text without decrypting it.
        /// </summary>
        public static bool HasStartupPassword
        {
            get
            {
                string result = settings.GetValue("StartupPassword");
                if (string.IsNullOrEmpty(result))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Null removes the row, so HasStartupPassword becomes false. Any other value, including
        /// "", is encrypted and stored. Unlike the key getters, this one does not trim the
        /// decrypted text.
        /// </summary>
        public static string StartupPassword
        {
            get
            {
                string key = settings.GetValue("StartupPassword");
                if (string.IsNullOrEmpty(key))
                {
                    return "";
                }
                return crypto.DecryptToString(key);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("StartupPassword");
                    return;
                }
                string key = crypto.EncryptToString(value ?? "");
                settings.SetValue("StartupPassword", key);
            }
        }

        /// <summary>
        /// Null is stored as encrypted empty text rather than removed. The setter leaves
        /// serverKeyCache as it is, so ResetServerKeyCache must run after a change before
        /// ServerKeyCache sees the new key.
        /// </summary>
        public static string ServerKey
        {
            get
            {
                string result = settings.GetValue("ServerKey");
                if (string.IsNullOrEmpty(result))
                {
                    return "";
                }
                return crypto.DecryptToString(result).Trim();
            }
            set
            {
                string encryptedKey = crypto.EncryptToString(value ?? "");                
                settings.SetValue("ServerKey", encryptedKey);
            }
        }

        /// <summary>
        /// Null means "not loaded"; since ServerKey returns "" rather than null, the first read is
        /// kept.
        /// </summary>
        public static string ServerKeyCache
        {
            get
            {                
                if (serverKeyCache == null)
                {
                    serverKeyCache = ServerKey;
                }
                return serverKeyCache;
            }             
        }

        public static bool MobileSync
        {
            get
            {
                bool? allow = settings.GetBoolean("MobileSync");
                if (allow == null)
                {
                    return DefaultAllowMobileSync;
                }
                return (bool)allow;
            }
            set
            {
                settings.SetBoolean("MobileSync", value);
            }
        }

        /// <summary>
        /// Null deletes the row; the getter also returns null for text that does not parse as an
        /// int.
        /// </summary>
        public static int? DatabaseVersion
        {
            get
            {
                return settings.GetInteger("DatabaseVersion");
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("DatabaseVersion");                    
                }
                else
                {
                    settings.SetInteger("DatabaseVersion", (int)value);
                }
            }
        }

        /// <summary>
        /// This and the state id properties below share one pattern: null removes the key, and a
        /// missing or unparsable value reads as null.
        /// </summary>
        public static int? DefaultStateId
        {
            get
            {
                return settings.GetInteger("DefaultStateId");
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("DefaultStateId");                    
                }
                else
                {
                    settings.SetInteger("DefaultStateId", (int)value);
                }
            }
        }

        public static int? StateIdOnClosedRecurrence
        {
            get
            {
                return settings.GetInteger("StateIdOnClosedRecurrence");
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("StateIdOnClosedRecurrence");                    
                }
                else
                {
                    settings.SetInteger("StateIdOnClosedRecurrence", (int)value);
                }
            }
        }

        public static int? StateIdOnActiveOccurrence
        {
            get
            {
                return settings.GetInteger("StateIdOnActiveOccurrence");
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("StateIdOnActiveOccurrence");                    
                }
                else
                {
                    settings.SetInteger("StateIdOnActiveOccurrence", (int)value);
                }
            }
        }

        public static int? StateIdOnPendingOccurrence
        {
            get
            {
                return settings.GetInteger("StateIdOnPendingOccurrence");
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("StateIdOnPendingOccurrence");                    
                }
                else
                {
                    settings.SetInteger("StateIdOnPendingOccurrence", (int)value);
                }
            }
        }
        
        /// <summary>
        /// The adapter writes with the invariant culture, so 4.5 is stored as "4.5" on any machine
        /// and parsed back the same way. The getter does not fall back to DefaultCriticalPriority.
        /// </summary>
        public static float? CriticalPriority
        {
            get
            {
                return settings.GetFloat("CriticalPriority");
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("CriticalPriority");                    
                }
                else
                {
                    settings.SetFloat("CriticalPriority", (float)value);
                }
            }
        }

        public static float? WarningPriority
        {
            get
            {
                return settings.GetFloat("WarningPriority");
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("WarningPriority");                    
                }
                else
                {
                    settings.SetFloat("WarningPriority", (float)value);
                }
            }
        }

        /// <summary>
        /// Enum.TryParse ignores case and also accepts numeric text. A missing row makes it fail,
        /// which yields Level; NeedField below falls back to None instead.
        /// </summary>
        public static PriorityFieldMode ImportanceField
        {
            get
            {
                PriorityFieldMode flag;
                string result = settings.GetValue("ImportanceField");
                if (Enum.TryParse(result, true, out flag))
                {
                    return flag;
                }
                else
                {
                    return PriorityFieldMode.Level;
                }
            }
            set
            {
                settings.SetValue("ImportanceField", value.ToString());
            }
        }

        public static PriorityFieldMode NeedField
        {
            get
            {
                PriorityFieldMode flag;
                string result = settings.GetValue("NeedField");
                if (Enum.TryParse(result, true, out flag))
                {
                    return flag;
                }
                else
                {
                    return PriorityFieldMode.None;
                }
            }
            set
            {
                settings.SetValue("NeedField", value.ToString());
            }
        }

        /// <summary>
        /// Falls back to Level, like ImportanceField.
        /// </summary>
        public static PriorityFieldMode UrgencyField
        {
            get
            {
                PriorityFieldMode flag;
                string result = settings.GetValue("UrgencyField");
                if (Enum.TryParse(result, true, out flag))
                {
                    return flag;
                }
                else
                {
                    return PriorityFieldMode.Level;
                }
            }
            set
            {
                settings.SetValue("UrgencyField", value.ToString());
            }
        }

        /// <summary>
        /// The setter resets the cache first so that ExternalCodeFieldCache rereads the new mode.
        /// </summary>
        public static OptionalFieldMode ExternalCodeField
        {
            get
            {
                OptionalFieldMode flag;
                string result = settings.GetValue("ExternalCodeField");
                if (Enum.TryParse(result, true, out flag))
                {
                    return flag;
                }
                else
                {
                    return OptionalFieldMode.None;
                }
            }
            set
            {
                ResetExternalCodeFieldCache();
                settings.SetValue("ExternalCodeField", value.ToString());
            }
        }

        /// <summary>
        /// Filled on the first read and kept from then on, since ExternalCodeField never returns
        /// null.
        /// </summary>
        public static OptionalFieldMode ExternalCodeFieldCache
        {
            get
            {
                if (externalCodeFieldCache == null)
                {
                    externalCodeFieldCache = ExternalCodeField;
                }
                return (OptionalFieldMode) externalCodeFieldCache;
            }
        }

        /// <summary>
        /// Missing or unparsable text gives OnTotalOccurrences.
        /// </summary>
        public static OccurrenceCountTrackingMode OccurrenceCountTracking
        {
            get
            {
                OccurrenceCountTrackingMode flag;
                string result = settings.GetValue("OccurrenceCountTracking");
                if (Enum.TryParse(result, true, out flag))
                {
                    return flag;
                }
                else
                {
                    return OccurrenceCountTrackingMode.OnTotalOccurrences; 
                }
            }
            set
            {
                settings.SetValue("OccurrenceCountTracking", value.ToString());
            }
        }

    }
}
