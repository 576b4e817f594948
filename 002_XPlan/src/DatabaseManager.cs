/*
 * Opens the application's SQLite database at startup. It applies a pending file move, decides
 * whether an old .mdf file needs importing, makes sure a .db file exists by copying the preset
 * file, takes an hourly backup and prunes old ones. It then builds the context, applies schema
 * upgrades, runs the legacy import, seeds default rows and preloads lookup tables. The path comes
 * from the command line when given, else from local settings. InitDatabase fixes the order: file
 * work happens before the context exists, and Upgrade runs before the import and the seeding.
 */
using Framework;
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Linq.Expressions;

namespace XPlan
{
    public class DatabaseManager
    {
		public BaseEntities OldDb;
		/// <summary>
		/// Context built by InitDatabase and registered with DbEntity; null until InitDatabase
		/// reaches that step.
		/// </summary>
		public DatabaseContext Db;

        /// <summary>
        /// RemoveExtraBackup keeps at most this many backups, the newest by file name, after the
        /// age pass has run.
        /// </summary>
        private const int MaxBackupCount = 20;
        /// <summary>
        /// A backup is deleted once its creation date plus this many days is before today; a file
        /// created on day 1 gets an end date of day 16, so it survives through day 16 and is
        /// removed on day 17.
        /// </summary>
        private const int MaxBackupDays = 15;

        /// <summary>
        /// Set only at the very end of InitDatabase and never reset here, so it stays false if any
        /// earlier step throws.
        /// </summary>
        private bool isOpen;
        public bool IsOpen
        {
            get
            {
                return isOpen;
            }
        }

        #region Open database

		/// <summary>
		/// OperationCanceledException from EnsureDatabase (the user declined creation or upgrade)
		/// leaves this method early, before the context is built and with IsOpen still false.
		/// </summary>
		public void InitDatabase()
		{
			// True only when the configured file is an .mdf whose .db counterpart is still
			// missing; it drives both the prompt in EnsureDatabase and the import below.
			bool migration = false;

            Main.Log.Log(LogType.Info, 103, LogLevel.Debug, "Begin of InitDatabase");
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // The move needs both settings; MoveDatabase clears them itself, so it runs at most
            // once per request.
            if (!string.IsNullOrEmpty(LocalSettings.MoveDatabaseFrom) && !string.IsNullOrEmpty(LocalSettings.MoveDatabaseTo))
            {
                MoveDatabase();
                Main.Log.Log(LogType.Info, 104, LogLevel.Service, "Database file moved.");
            }

            // The raw path keeps the configured extension while the other has ".mdf" replaced by
            // ".db"; for "C:\x\plan.mdf" they are "C:\x\plan.mdf" and "C:\x\plan.db".
            string dbPathOrig = GetDatabasePath(true);
            string dbPath = GetDatabasePath(false);

            // Check if a migration is needed (an .mdf path whose .db file does not exist yet)
            if(!string.IsNullOrEmpty(dbPathOrig) && dbPathOrig.EndsWith(".mdf", StringComparison.InvariantCultureIgnoreCase))
            {
                // Once an import has produced the .db file this test fails, so the import is not
                // repeated on later starts.
                if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
                {
                    migration = true;
                }
            }

            // Make sure that there is a correct file, otherwise create a blank one (when migration is needed or user wants)
            EnsureDatabase(migration);
            Main.Log.Log(LogType.Info, 104, LogLevel.Debug, "Database file checked.");

            // Automatic backup
            if(LocalSettings.AutomaticBackup)
            {
                // The copy is taken before the context opens, so it holds the file as it was
                // before Upgrade, the import or seeding change it.
                Backup();
            }
            // Pruning runs even when automatic backup is off, so old backups are still removed.
            RemoveExtraBackup();
            Main.Log.Log(LogType.Info, 104, LogLevel.Debug, "Database backup checked.");

            Db = new DatabaseContext(GetConnectionString());
            // DbEntity gets the context before Upgrade and seeding run.
            DbEntity.SetDb(Db);

            // Upgrade comes before the import and the seeding because both write rows into the
            // columns it adds or converts.
            Upgrade();

            if (migration)
			{
				// Old legacy database, needs migration
				DatabaseLegacyManager oldDb = new DatabaseLegacyManager();
				// The legacy reader is given the raw .mdf path, while Db points at the .db file
				// that EnsureDatabase copied from the preset.
				oldDb.Init(GetDatabasePath(true));
				oldDb.Migrate(oldDb.Db, Db);
				oldDb.Close();
                Main.Log.Log(LogType.Info, 105, LogLevel.Standard, "SQL database imported.");
            }
			else
			{
				// Reached when the .db file already exists; a leftover .mdf is renamed with an
				// "_imported" suffix, and any failure of the rename is swallowed so startup goes
				// on.
				if (GetDatabasePath(true).EndsWith(".mdf"))
				{
					// Rename old .mdf
					try { System.IO.File.Move(GetDatabasePath(true), GetDatabasePath(true) + "_imported"); }
					catch { }
				}
			}

            try
            {
                // The busy cursor covers the seeding, and finally releases it even when seeding
                // throws.
                CursorEx.RequestBusy();
                // Add preset if database is empty
                PopulateWithPreset();
            }
            finally
            {
                CursorEx.ReleaseBusy();
            }

            // Preload tables
            // Reading the tables loads their rows into the context once, at startup.
            Db.Settings.ToList();
            Db.Sequences.ToList();
            Db.WorkItemTypes.ToList();
            Db.WorkItemStates.ToList();

            // Reached only when every step above has completed without throwing.
            isOpen = true;
            Main.Log.Log(LogType.Info, 105, LogLevel.Service, "Database initialized.");
            stopwatch.Stop();
            Main.Log.Log(LogType.Info, 105, LogLevel.Debug, "End of InitDatabase (" + stopwatch.ElapsedMilliseconds + " ms).");
        }

        #region Connectionstring
        /// <summary>
        /// Always points at the .db form of the path; ForeignKeys turns on SQLite's foreign-key
        /// enforcement, which SQLite leaves off per connection by default.
        /// </summary>
        private string GetConnectionString()
        {
            var connectionStringBuilder = new SQLiteConnectionStringBuilder();
            connectionStringBuilder.DataSource = GetDatabasePath(false);
            connectionStringBuilder.ForeignKeys = true;
            return connectionStringBuilder.ToString();
        }
        #endregion

        #region Get database info
        /// <summary>
        /// The command-line path takes precedence over the stored setting; the result is null or
        /// empty when neither supplies one. Unless raw is asked for, every ".mdf" in the path
        /// becomes ".db"; string.Replace is case-sensitive, so "plan.MDF" is returned unchanged.
        /// </summary>
        public string GetDatabasePath(bool raw = false)
        {
            string dbPath;

            // Check command-line params
            if (string.IsNullOrEmpty(App.CommandLineArgs.DatabasePath))
            {
                // Check settings
                dbPath = LocalSettings.DatabasePath;
            }
            else
            {
                dbPath = App.CommandLineArgs.DatabasePath;
            }

            // Change from .mdf to .db
            if(!raw && !string.IsNullOrEmpty(dbPath))
            {
                dbPath = dbPath.Replace(".mdf", ".db");
            }

            return dbPath;
        }

        /// <summary>
        /// Name of the .db file only, without its directory.
        /// </summary>
        public string GetDatabaseFileName()
        {
            return Path.GetFileName(GetDatabasePath(false));
        }
        #endregion

        #region Create
        /// <summary>
        /// Copies the preset file into place when the .db file is missing; allowCreate decides
        /// whether the user is asked first. From InitDatabase, migrationNeeded is always false in
        /// the no-path branch, because migration needs a non-empty .mdf path. So that default file
        /// is created silently.
        /// </summary>
        protected void EnsureDatabase(bool migrationNeeded) // migrationNeeded: if true I need to create the file if it is missing
        {
            bool createNeeded = false;
            bool allowCreate = true;

            string dbPath, dbPathExpected;

            if (!string.IsNullOrEmpty(App.CommandLineArgs.DatabasePath))
            {
                // Database path supplied by command line
                dbPath = App.CommandLineArgs.DatabasePath.Replace(".mdf", ".db");
                // The configured path with its original extension is kept for the upgrade prompt;
                // the file check itself uses the .db form.
                dbPathExpected = App.CommandLineArgs.DatabasePath;
                if(!File.Exists(dbPath))
                {
                    createNeeded = true;
                    allowCreate = true;
                }
            }
            else
            {
                dbPath = (LocalSettings.DatabasePath ?? "").Replace(".mdf", ".db");
                dbPathExpected = LocalSettings.DatabasePath ?? "";

                // Stores the default location in the settings as a side effect, so later calls to
                // GetDatabasePath return it.
                if (string.IsNullOrEmpty(dbPath))
                {
                    // No database parameters; implicit default file is used.
                    LocalSettings.DatabasePath = Path.Combine(IOHelper.GetDataDirectory(false), IOHelper.DefaultDatabaseName);
                    dbPath = LocalSettings.DatabasePath;
                    createNeeded = true;
                    allowCreate = migrationNeeded;
                }
                else if (!File.Exists(dbPath))
                {
                    createNeeded = true;
                    allowCreate = true;
                }
            }

            if (createNeeded)
            {
                if(allowCreate)
                {
                    if (migrationNeeded)
                    {
                        // Declining throws OperationCanceledException, which leaves InitDatabase
                        // before any file is created.
                        if(allowCreate && !Main.Prompt.AskConfirmation("The database file has an old format and must be upgraded ('" + dbPathExpected + "').\r\nThe data will be automatically exported into a new format database, which will become the new database file. The old file won't be deleted.\r\nThe upgrade may take a few minutes.\r\n\r\nDo you want to upgrade the database now?"))
                        {
                            throw new OperationCanceledException();
                        }
                    }
                    else
                    {
                        if (allowCreate && !Main.Prompt.AskWarningConfirmation("Database file not found ('" + dbPath + "').\r\n\r\nDo you want to create it?", PromptAction.Cancel))
                        {
                            throw new OperationCanceledException();
                        }
                    }
                }

                // CreateDirectory does nothing when the folder already exists; File.Copy without
                // the overwrite flag throws if the target file is present.
                Directory.CreateDirectory(Path.GetDirectoryName(dbPath));
                File.Copy(IOHelper.GetPresetDatabasePath(), dbPath);
            }
        }
        #endregion

        #region Preset
        /// <summary>
        /// Seeds each lookup table independently, and only when it is empty. Count() queries stored
        /// rows, while Add only stages entities until the final SaveChanges. So the checks below do
        /// not see rows added earlier in this call. All rows are written together at the end.
        /// </summary>
        private void PopulateWithPreset()
        {
            // Captured before anything is added: true only when there are no views and no work
            // item types.
            bool databaseIsEmpty = Db.Views.Count() <= 0 && !(Db.WorkItemTypes.Count() > 0);

            // Both stay 0 unless their tables are seeded in this same call; the sample item needs
            // both to be non-zero.
            int prevState = 0;
            int areaType = 0;

            #region WorkItemTypes
            if (Db.WorkItemTypes.Count() <= 0)
            {
                XWorkItemType itemType = new XWorkItemType();
                itemType.SetNewId();
                itemType.Name = "Area";
                // Levels rise in steps of 10, from Area at 10 to Action at 50; every type is tied
                // to the default sequence created further down.
                itemType.Level = 10;
                itemType.BorderThickness = 2f;
                itemType.ColorR = 192;
                itemType.ColorG = 244;
                itemType.ColorB = 192;
                itemType.SequenceId = XSequence.DefaultSequenceId;
                Db.WorkItemTypes.Add(itemType);

                itemType = new XWorkItemType();
                itemType.SetNewId();
                itemType.Name = "Project";
                itemType.Level = 20;
                itemType.BorderThickness = 4f;
                itemType.ColorR = 192;
                itemType.ColorG = 224;
                itemType.ColorB = 255;
                itemType.SequenceId = XSequence.DefaultSequenceId;
                Db.WorkItemTypes.Add(itemType);

                itemType = new XWorkItemType();
                itemType.SetNewId();
                itemType.Name = "Phase";
                itemType.Level = 30;
                itemType.BorderThickness = 2f;
                itemType.ColorR = 255;
                itemType.ColorG = 255;
                itemType.ColorB = 160;
                itemType.SequenceId = XSequence.DefaultSequenceId;
                Db.WorkItemTypes.Add(itemType);

                itemType = new XWorkItemType();
                itemType.SetNewId();
                itemType.Name = "Task";
                itemType.Level = 40;
                itemType.BorderThickness = 1f;
                itemType.ColorR = 255;
                itemType.ColorG = 255;
                itemType.ColorB = 240;
                itemType.SequenceId = XSequence.DefaultSequenceId;
                Db.WorkItemTypes.Add(itemType);

                itemType = new XWorkItemType();
                itemType.SetNewId();
                itemType.Name = "Action";
                itemType.Level = 50;
                itemType.BorderThickness = 1f;
                itemType.ColorR = 248;
                itemType.ColorG = 248;
                itemType.ColorB = 248;
                itemType.SequenceId = XSequence.DefaultSequenceId;
                Db.WorkItemTypes.Add(itemType);

                // itemType is the last type added, Action at level 50, so the sample item gets
                // that type.
                areaType = itemType.Id; // a leaf type
            }
            #endregion

            #region WorkItemState
            if (Db.WorkItemStates.Count() <= 0)
            {
                // Suspended
                XWorkItemState state = new XWorkItemState();
                state.SetNewId();
                state.Name = "Suspended";
                // The state kind is stored as a byte; Order runs from 10 to 60 in the order the
                // states are added.
                state.TypeId = (byte)WorkItemStateType.Open;
                state.ColorR = 239;
                state.ColorG = 239;
                state.ColorB = 239;
                state.Order = 10;
                Db.WorkItemStates.Add(state);

                // Pending
                state = new XWorkItemState();
                state.SetNewId();
                state.Name = "Pending";
                state.TypeId = (byte)WorkItemStateType.Open;
                state.ColorR = 239;
                state.ColorG = 239;
                state.ColorB = 239;
                state.Order = 20;
                Db.WorkItemStates.Add(state);

                // Wait
                state = new XWorkItemState();
                state.SetNewId();
                state.Name = "Wait";
                state.TypeId = (byte)WorkItemStateType.Progress;
                state.ColorR = 223;
                state.ColorG = 223;
                state.ColorB = 223;
                state.Order = 30;
                Db.WorkItemStates.Add(state);

                // Go
                state = new XWorkItemState();
                state.SetNewId();
                state.Name = "Go";
                state.TypeId = (byte)WorkItemStateType.Progress;
                state.ColorR = 223;
                state.ColorG = 223;
                state.ColorB = 223;
                state.Order = 40;
                Db.WorkItemStates.Add(state);

                // Progress
                state = new XWorkItemState();
                state.SetNewId();
                state.Name = "Progress";
                state.TypeId = (byte)WorkItemStateType.Progress;
                state.ColorR = 223;
                state.ColorG = 223;
                state.ColorB = 223;
                state.Order = 50;
                Db.WorkItemStates.Add(state);
                // The sample item gets the Progress state.
                prevState = state.Id;

                // Closed
                state = new XWorkItemState();
                state.SetNewId();
                state.Name = "Closed";
                state.TypeId = (byte)WorkItemStateType.Closed;
                state.ColorR = 239;
                state.ColorG = 239;
                state.ColorB = 239;
                state.Order = 60;
                Db.WorkItemStates.Add(state);
            }
            #endregion

            bool viewCreated = false;

            #region WorkItems & WorkItemConnections
            // Views and the sample item are seeded only when both work items and views are absent.
            if (Db.WorkItems.Count() <= 0 && Db.Views.Count() <= 0)
            {
                // Views
                XView view = new XView();
                view.SetNewId();
                view.Name = "Areas & projects";
                view.Filter = "type=area or type=project";
                view.QuickFilter = "statetype<>closed AND startdate<>future";
                Db.Views.Add(view);

                view = new XView();
                view.SetNewId();
                view.Name = "Pending";
                view.Filter = "type<>area and startdate<>future and statetype=open";
                view.QuickFilter = "statetype<>closed AND startdate<>future";
                Db.Views.Add(view);

                view = new XView();
                view.SetNewId();
                view.Name = "Projects";
                view.Filter = "type=project";
                view.QuickFilter = "statetype<>closed AND startdate<>future";
                Db.Views.Add(view);

                view = new XView();
                view.SetNewId();
                view.Name = "Today";
                view.Filter = "type<>area and type<>project and startdate<>future and statetype=progress";
                view.QuickFilter = "statetype<>closed AND startdate<>future";
                Db.Views.Add(view);

                view = new XView();
                view.SetNewId();
                view.Name = "General";
                view.Filter = "startdate<>future and statetype<>closed";
                view.QuickFilter = "statetype<>closed AND startdate<>future";
                Db.Views.Add(view);
                // The last view added, General, becomes the default view in local settings.
                LocalSettings.DefaultViewId = view.Id;

                viewCreated = true;
            }
            #endregion

            // If no view exists and none was created, create the default one
            if (Db.Views.Count() <= 0 && !viewCreated)
            {
                XView view = new XView();
                view.SetNewId();
                view.Name = "General";
                view.Filter = "startdate<>future and statetype<>closed";
                view.QuickFilter = "statetype<>closed AND startdate<>future";
                Db.Views.Add(view);
                LocalSettings.DefaultViewId = view.Id;
            }


            #region Sequence
            // The sequence gets the fixed default Id that the types and the sample item above
            // already reference.
            if (Db.Sequences.Count() <= 0)
            {
                XSequence sequence = new XSequence();
                sequence.Id = XSequence.DefaultSequenceId;
                sequence.Prefix = "#";
                sequence.Digits = 1;
                Db.Sequences.Add(sequence);
            }
            #endregion

            // Work item
            if (databaseIsEmpty && prevState > 0 && areaType > 0 && Db.WorkItems.Count() <= 0)
            {
                XWorkItem item = new XWorkItem();
                item.SetNewId();
                item.SequenceId = XSequence.DefaultSequenceId;
                item.Number = 1;
                item.Title = "I'm a sample item. Just delete me and add yours!";
                item.Description = "You can delete me by the context menu (right click) or by selecting me and pressing CANC.";
                item.StateId = prevState;
                item.TypeId = areaType;
                Db.WorkItems.Add(item);
            }

            // A single save writes every staged row from this method.
            Db.SaveChanges();
        }
        #endregion

        #region Source
        /// <summary>
        /// Uses the same precedence as GetDatabasePath: a command-line path wins over the settings.
        /// </summary>
        public DatabaseReferenceSource DatabaseReferenceSource
        {
            get
            {
                if (!string.IsNullOrEmpty(App.CommandLineArgs.DatabasePath))
                {
                    return DatabaseReferenceSource.CommandLine;
                }
                else
                {
                    return DatabaseReferenceSource.Settings;
                }
            }
        }
        #endregion

        #region Backup
        public static string GetBackupFilesPattern(string dbPath)
        {
            // Matches the names Backup writes: the database file name without extension, "-",
            // eight characters, "-", two characters, ".bak". For plan.db it matches
            // plan-yyyyMMdd-HH.bak.
            return Path.GetFileNameWithoutExtension(dbPath) + "-????????-??.bak";
        }
        /// <summary>
        /// Relocates the database file and its backups as requested in the settings. It deletes
        /// "_log.ldf" companions at both ends and overwrites an existing target. It updates
        /// DatabasePath only when MoveDatabaseSetting was true.
        /// </summary>
        private void MoveDatabase()
        {
            string dbFrom = (LocalSettings.MoveDatabaseFrom ?? "");
            string dbTo = (LocalSettings.MoveDatabaseTo ?? "");

            bool moveSetting = LocalSettings.MoveDatabaseSetting ?? false;
            if (string.IsNullOrEmpty(LocalSettings.MoveDatabaseFrom) || string.IsNullOrEmpty(LocalSettings.MoveDatabaseTo))
            {
                return;
            }

            // Prevent further movings in the case of failure
            LocalSettings.MoveDatabaseTo = null;
            LocalSettings.MoveDatabaseFrom = null;
            LocalSettings.MoveDatabaseSetting = null;

            // The companion log file sits next to the file and is named after it, so "plan.mdf"
            // has "plan_log.ldf".
            string fileDatabaseFromLog = Path.Combine(Path.GetDirectoryName(dbFrom), Path.GetFileNameWithoutExtension(dbFrom) + "_log.ldf");
            if (File.Exists(fileDatabaseFromLog))
            {
                File.Delete(fileDatabaseFromLog);
            }

            string fileDatabaseToLog = Path.Combine(Path.GetDirectoryName(dbTo), Path.GetFileNameWithoutExtension(dbTo) + "_log.ldf");
            if(File.Exists(fileDatabaseToLog))
            {
                File.Delete(fileDatabaseToLog);
            }

            // File.Move throws when the target exists, so an existing target is deleted first.
            if (File.Exists(dbTo))
            {
                File.Delete(dbTo);
            }

            // Move
            File.Move(dbFrom, dbTo);

            // Move backups
            string directoryFrom = Path.GetDirectoryName(dbFrom);
            string rootFrom = Path.GetFileNameWithoutExtension(dbFrom);
            string directoryTo = Path.GetDirectoryName(dbTo);
            string rootTo = Path.GetFileNameWithoutExtension(dbTo);

            string fileTemplate = GetBackupFilesPattern(dbFrom);

            // Backups are found with the pattern of the source name and renamed to the target's
            // root.
            foreach (string backFrom in Directory.GetFiles(directoryFrom, fileTemplate))
            {
                // With roots "old" and "new", "old-yyyyMMdd-HH.bak" becomes "new-yyyyMMdd-HH.bak"
                // in the target directory.
                string backTo = Path.GetFileName(backFrom).Replace(rootFrom + "-", rootTo + "-");
                string backToPath = Path.Combine(directoryTo, backTo);

                if (File.Exists(backToPath))
                {
                    File.Delete(backToPath);
                }

                File.Move(backFrom, backToPath);
            }

            // Update settings
            if (moveSetting)
            {
                LocalSettings.DatabasePath = dbTo;
            }
        }
        /// <summary>
        /// Takes at most one backup per hour: the name carries the date and hour, so a later start
        /// in the same hour finds the file and returns.
        /// </summary>
        private void Backup()
        {
            // Exit when database file does not exist
            if(!File.Exists(GetDatabasePath(false)))
            {
                return;
            }

            // Compute backup name for the current hour and date
            string rootFrom = Path.GetFileNameWithoutExtension(GetDatabasePath(false));

            // For plan.db opened at 14:xx this gives plan-yyyyMMdd-14.bak in the folder of the
            // database.
            string backFileName = Path.Combine(Path.GetDirectoryName(GetDatabasePath(false)), rootFrom + DateTime.Now.ToString("-yyyyMMdd-HH") + ".bak");

            // Exit when backup already exists
            if(File.Exists(backFileName))
            {
                return;
            }

            // Backup
            File.Copy(GetDatabasePath(false), backFileName, false);
        }
        /// <summary>
        /// Runs two passes over the backups matching the database name. The first removes files
        /// past their age limit. The second lists the survivors again and deletes all but the
        /// newest MaxBackupCount.
        /// </summary>
        private void RemoveExtraBackup()
        {
            // Remove backup files older than...
            string[] files = Directory.GetFiles(Path.GetDirectoryName(GetDatabasePath(false)), GetBackupFilesPattern(GetDatabasePath(false)));
            foreach(string file in files)
            {
                // The end date is taken from the file system's creation time, not from the date in
                // the name.
                DateTime endLife = Directory.GetCreationTime(file).AddDays(MaxBackupDays).Date;

                if(endLife < DateTime.Now.Date)
                {
                    File.Delete(file);
                }
            }

            // Remove backup files exceeding max count
            files = Directory.GetFiles(Path.GetDirectoryName(GetDatabasePath(false)), GetBackupFilesPattern(GetDatabasePath(false)));
            // The date-hour stamp has a fixed width after the same root, so sorting names in
            // reverse puts the newest first; with 25 files, indexes 20 to 24 are the five oldest
            // and are deleted.
            Array.Sort(files, StringComparer.InvariantCultureIgnoreCase);
            Array.Reverse(files);
            for (int i = MaxBackupCount; i < files.Length; i++)
            {
                File.Delete(files[i]);
            }
        }
        #endregion

        #region Upgrade
        /// <summary>
        /// Brings older .db files up to the current schema. Each step runs only when its check
        /// fails, so an up-to-date file is left unchanged. Opens the connection if it is closed.
        /// </summary>
        protected void Upgrade()
        {
            SQLiteConnection conn = (SQLiteConnection)Db.Database.Connection;
            bool wasOpen = conn.State == ConnectionState.Open;

            if (!wasOpen)
            {
                conn.Open();
            }

            if (!DataHelper.HasColumn("Views", "ColumnGrouping", conn))
            {
                // The Views columns are added as nullable, so existing rows get NULL.
                new SQLiteCommand("ALTER TABLE Views ADD COLUMN ColumnGrouping TEXT(32) NULL", conn).ExecuteNonQuery();
            }
            if (!DataHelper.HasColumn("Views", "RowGrouping", conn))
            {
                new SQLiteCommand("ALTER TABLE Views ADD COLUMN RowGrouping TEXT(32) NULL", conn).ExecuteNonQuery();
            }
            if (!DataHelper.HasColumn("Views", "QuickFilter", conn))
            {
                new SQLiteCommand("ALTER TABLE Views ADD COLUMN QuickFilter TEXT(1024) NULL", conn).ExecuteNonQuery();
            }

            // Converts a column to INTEGER by adding a new column, filling it with the old value
            // times 10 and swapping names, so the old data stays as Old_Importance. CAST
            // truncates: 0.25 becomes CAST(2.5) = 2. The transaction commits the add, update and
            // renames together.
            if (!DataHelper.IsColumnInteger("WorkItems", "Importance", conn))
            {
                SQLiteTransaction trans = conn.BeginTransaction();
                new SQLiteCommand("ALTER TABLE WorkItems ADD COLUMN New_Importance INTEGER NULL", conn).ExecuteNonQuery();
                new SQLiteCommand("UPDATE WorkItems SET New_Importance = CAST(Importance*10 AS INTEGER)", conn).ExecuteNonQuery();
                DataHelper.RenameColumn("WorkItems", "Importance", "Old_Importance", conn);
                DataHelper.RenameColumn("WorkItems", "New_Importance", "Importance", conn);
                trans.Commit();
            }

            if (!DataHelper.IsColumnInteger("WorkItems", "Need", conn))
            {
                SQLiteTransaction trans = conn.BeginTransaction();
                new SQLiteCommand("ALTER TABLE WorkItems ADD COLUMN New_Need INTEGER NULL", conn).ExecuteNonQuery();
                new SQLiteCommand("UPDATE WorkItems SET New_Need = CAST(Need*10 AS INTEGER)", conn).ExecuteNonQuery();
                DataHelper.RenameColumn("WorkItems", "Need", "Old_Need", conn);
                DataHelper.RenameColumn("WorkItems", "New_Need", "Need", conn);
                trans.Commit();
            }

            if (!DataHelper.IsColumnInteger("WorkItems", "Urgency", conn))
            {
                SQLiteTransaction trans = conn.BeginTransaction();
                new SQLiteCommand("ALTER TABLE WorkItems ADD COLUMN New_Urgency INTEGER NULL", conn).ExecuteNonQuery();
                new SQLiteCommand("UPDATE WorkItems SET New_Urgency = CAST(Urgency*10 AS INTEGER)", conn).ExecuteNonQuery();
                DataHelper.RenameColumn("WorkItems", "Urgency", "Old_Urgency", conn);
                DataHelper.RenameColumn("WorkItems", "New_Urgency", "Urgency", conn);
                trans.Commit();
            }

            // Effort columns use the same swap with a factor of 480: 1.5 becomes 720, and 0.001
            // becomes CAST(0.48) = 0.
            if (!DataHelper.IsColumnInteger("WorkItems", "EffortMin", conn))
            {
                SQLiteTransaction trans = conn.BeginTransaction();
                new SQLiteCommand("ALTER TABLE WorkItems ADD COLUMN New_EffortMin INTEGER NULL", conn).ExecuteNonQuery();
                new SQLiteCommand("UPDATE WorkItems SET New_EffortMin = CAST(EffortMin*480 AS INTEGER)", conn).ExecuteNonQuery();
                DataHelper.RenameColumn("WorkItems", "EffortMin", "Old_EffortMin", conn);
                DataHelper.RenameColumn("WorkItems", "New_EffortMin", "EffortMin", conn);
                trans.Commit();
            }

            if (!DataHelper.IsColumnInteger("WorkItems", "EffortMax", conn))
            {
                SQLiteTransaction trans = conn.BeginTransaction();
                new SQLiteCommand("ALTER TABLE WorkItems ADD COLUMN New_EffortMax INTEGER NULL", conn).ExecuteNonQuery();
                new SQLiteCommand("UPDATE WorkItems SET New_EffortMax = CAST(EffortMax*480 AS INTEGER)", conn).ExecuteNonQuery();
                DataHelper.RenameColumn("WorkItems", "EffortMax", "Old_EffortMax", conn);
                DataHelper.RenameColumn("WorkItems", "New_EffortMax", "EffortMax", conn);
                trans.Commit();
            }

            if (!DataHelper.IsColumnInteger("WorkItems", "ChildrenEffortMin", conn))
            {
                SQLiteTransaction trans = conn.BeginTransaction();
                new SQLiteCommand("ALTER TABLE WorkItems ADD COLUMN New_ChildrenEffortMin INTEGER NULL", conn).ExecuteNonQuery();
                new SQLiteCommand("UPDATE WorkItems SET New_ChildrenEffortMin = CAST(ChildrenEffortMin*480 AS INTEGER)", conn).ExecuteNonQuery();
                DataHelper.RenameColumn("WorkItems", "ChildrenEffortMin", "Old_ChildrenEffortMin", conn);
                DataHelper.RenameColumn("WorkItems", "New_ChildrenEffortMin", "ChildrenEffortMin", conn);
                trans.Commit();
            }

            if (!DataHelper.IsColumnInteger("WorkItems", "ChildrenEffortMax", conn))
            {
                SQLiteTransaction trans = conn.BeginTransaction();
                new SQLiteCommand("ALTER TABLE WorkItems ADD COLUMN New_ChildrenEffortMax INTEGER NULL", conn).ExecuteNonQuery();
                new SQLiteCommand("UPDATE WorkItems SET New_ChildrenEffortMax = CAST(ChildrenEffortMax*480 AS INTEGER)", conn).ExecuteNonQuery();
                DataHelper.RenameColumn("WorkItems", "ChildrenEffortMax", "Old_ChildrenEffortMax", conn);
                DataHelper.RenameColumn("WorkItems", "New_ChildrenEffortMax", "ChildrenEffortMax", conn);
                trans.Commit();
            }
        }
        #endregion
        #endregion
    }
}
