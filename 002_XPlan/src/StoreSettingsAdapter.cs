/*
 * Keeps named string settings, optionally tied to an object id, as XSetting rows in an Entity
 * Framework context, and converts them to and from bool, int, long, float and date. The
 * constructor loads every settings row into the context. After that, all reads and removals search
 * only db.Settings.Local, the rows tracked in memory, which includes added rows and leaves out
 * removed ones. Writes replace the matching row with a new one and stay pending until SaveChanges
 * is called on the context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace XPlan
{
    public class StoreSettingsAdapter
    {
        private DatabaseContext db;

        public StoreSettingsAdapter(DatabaseContext db)
        {
            this.db = db;
            Load();
        }

        /// <summary>
        /// ToList is called only to run the query, so that every row becomes tracked and shows up
        /// in Local; without it, GetValue would find nothing.
        /// </summary>
        public void Load() 
        {
            db.Settings.ToList();
        }

        /// <summary>
        /// Throws when the context is null; the other members use the field directly.
        /// </summary>
        protected DatabaseContext Db
        {
            get
            {
                if (db == null)
                {
                    throw new NullReferenceException("Database reference for settings is missing.");
                }
                return db;
            }
        }

        /// <summary>
        /// Removing first keeps one row per name and object id. The new row gets a fresh id from
        /// SetNewId rather than reusing the old one.
        /// </summary>
        public void SetValue(string name, string value, long? objectId = null)
        {
            Remove(name, objectId);
            XSetting setting = new XSetting();
            setting.SetNewId();
            setting.Name = name;
            setting.Value = value;

            setting.ObjectId = objectId;

            db.Settings.Add(setting);
        }

        public void SetBoolean(string name, bool value, long? objectId = null)
        {
            SetValue(name, value ? "True" : "False", objectId);
        }

        public void SetInteger(string name, int value, long? objectId = null)
        {
            SetValue(name, value.ToString(), objectId);
        }

        public void SetLong(string name, long value, long? objectId = null)
        {
            SetValue(name, value.ToString(), objectId);
        }

        public void SetFloat(string name, float value, long? objectId = null)
        {
            // The invariant culture gives a dot as the decimal separator, so 4.5F becomes "4.5",
            // which matches GetFloat.
            SetValue(name, value.ToString(CultureInfo.InvariantCulture), objectId);
        }

        public void SetDate(string name, DateTime value, long? objectId = null)
        {
            // Keeps only year, month and day as eight digits; GetDate reads them back with
            // TryParseUniversalDateString.
            SetValue(name, value.ToString("yyyyMMdd"), objectId);
        }

        public string GetValue(string name, long? objectId = null)
        {            
            if (db.Settings.Local.Any())
            {
                // The name match ignores case by lowering both sides, and a null objectId matches
                // only rows with no object id. The first match is returned.
                foreach (XSetting ss in db.Settings.Local.Where(ss => ss.Name.ToLower() == name.ToLower() && ss.ObjectId == objectId))
                {
                    return ss.Value;
                }
            }
            return null;            
        }

        public bool HasAny(string name)
        {
            if (db.Settings.Local.Any())
            {
                // Ignores the object id, so a row with this name for any object counts.
                return db.Settings.Local.Where(ss => ss.Name.ToLower() == name.ToLower()).Count() > 0;
            }
            return false;
        }

        public bool? GetBoolean(string name, long? objectId = null)
        {
            string result = GetValue(name, objectId);
            if (result != null)
            {
                // Only true and false, in any case, are recognised; other text returns null, the
                // same as a missing row.
                if (result.ToLower() == "true")
                {
                    return true;
                }
                else if (result.ToLower() == "false")
                {
                    return false;
                }
            }
            return null;
        }

        public int? GetInteger(string name, long? objectId = null)
        {
            string result = GetValue(name, objectId);
            if (result != null)
            {
                int x;
                if (int.TryParse(result, out x))
                {
                    return x;
                }
            }
            return null;
        }

        public long? GetLong(string name, long? objectId = null)
        {
            string result = GetValue(name, objectId);
            if (result != null)
            {
                long x;
                if (long.TryParse(result, out x))
                {
                    return x;
                }
            }
            return null;
        }

        public float? GetFloat(string name, long? objectId = null)
        {
            string result = GetValue(name, objectId);
            if (result != null)
            {
                float x;
                if (float.TryParse(result, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                {
                    return x;
                }
            }
            return null;
        }

        public DateTime? GetDate(string name, long? objectId = null)
        {
            string result = GetValue(name, objectId);
            if (result != null)
            {
                DateTime date;
                if (Common.Common.TryParseUniversalDateString(result, out date))
                {
                    return date;
                }
            }
            return null;
        }

        public void Remove(string name, long? objectId = null)
        {
            if (db.Settings.Local.Any())
            {
                XSetting s;
                // Loops until no match remains, relying on DbSet.Remove dropping the row from
                // Local; this also deletes any duplicates.
                while ((s = db.Settings.Local.FirstOrDefault(x => x.Name.ToLower() == name.ToLower() && x.ObjectId == objectId)) != null)
                {
                    db.Settings.Remove(s);
                }
            }
        }

        public void RemoveAll(string name)
        {
            if (db.Settings.Local.Any())
            {
                XSetting s;
                // The same loop as Remove, but matching rows for every object id.
                while ((s = db.Settings.Local.FirstOrDefault(x => x.Name.ToLower() == name.ToLower())) != null)
                {
                    db.Settings.Remove(s);
                }
            }
        }

    }
}
