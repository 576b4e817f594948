/*
 * Opens a legacy SQL Server LocalDB database through the BaseEntities model and can copy its
 * contents into the newer SQLite-backed DatabaseContext. Init first makes sure a suitable LocalDB
 * engine exists, offering to run a bundled installer if it does not. It then connects, retrying
 * after a fresh install, and adds any columns the model expects to an older schema. Finally it
 * loads every table into the context. Migrate reads the legacy sets and writes converted rows to
 * the new context. Close releases the connection and the database file. Init must run before Db is
 * used, and Close needs an initialized Db.
 */
using Microsoft.Win32;
using System;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using XPlan.Logic;

namespace XPlan {
	public class DatabaseLegacyManager {

		/// <summary>
		/// Set by Init and reset to null by Close.
		/// </summary>
		public BaseEntities Db;
		/// <summary>
		/// Becomes true only after connecting, upgrading and preloading have all succeeded.
		/// </summary>
		private bool open;
		private string databasePath;

		public void Init(string databasePath) {
			this.databasePath = databasePath;

			// Each pass checks the engine and then tries to connect; the loop only repeats when
			// the connection fails right after EnsureEngine has marked the engine as installed.
			for (;;) {
				EnsureEngine();

				Main.Log.Log(Framework.LogType.Info, 104, Framework.LogLevel.Debug,
					"SQL database engine checked.");

				try {
					Db = new BaseEntities(GetEntityConnectionString());

					Db.Database.Connection.Open();

					Main.Log.Log(Framework.LogType.Info, 104, Framework.LogLevel.Debug,
						"SQL database connection opened.");
				} catch (Exception) {
					// Recording NotWorking before deciding keeps EnsureEngine from taking its
					// early return on the next pass, because that return only happens while the
					// status is Working.
					LocalSettings.DbConnectionStatus = DbConnectionStatus.NotWorking;

					if (LocalSettings.LocalDbInstallation == LocalDbInstallations.Installed)
						continue; // reinstalled SQL engine - retry

					// Any other failure is passed to the caller with its original stack.
					throw;
				}

				break;
			}

			LocalSettings.DbConnectionStatus = DbConnectionStatus.Working;

			// Adds the columns the model maps (ExternalCode, the link ids) to an older database.
			Upgrade((SqlConnection)Db.Database.Connection);

			// Each ToList runs a query and attaches every row to the context, so the whole
			// database is loaded up front; the returned lists themselves are discarded.
			Db.Settings.ToList();
			Db.Sequences.ToList();
			Db.TaskTypes.ToList();
			Db.TaskStates.ToList();
			Db.Tags.ToList();

			Db.Tasks.ToList();
			Db.TaskLinks.ToList();
			Db.TaskTags.ToList();
			Db.Views.ToList();

			open = true;

			Main.Log.Log(Framework.LogType.Info, 104, Framework.LogLevel.Debug,
				"SQL database initialized.");
		}

		public bool IsOpen() {
			return open;
		}

		public void Close() {
			// Throws if Init has not run, because Db is then null.
			Db.Database.Connection.Close();
			Db.Dispose();
			Db = null;
			open = false;

			// release db file
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Each step first checks sys.columns for its column, so running this on an already
		/// upgraded database changes nothing and logs nothing.
		/// </summary>
		protected void Upgrade(SqlConnection connection) {
			// easy (not robust?) way to check what version we're dealing with

			var con = connection ?? new SqlConnection(GetSqlConnectionString());
			// This local shadows the field; it records whether the connection came in open, so
			// only a connection opened here is closed at the end.
			var open = con.State == System.Data.ConnectionState.Open;
			if (!open)
				con.Open();

			// update tables:
			// add new column 'ExternalCode'

			if (!DataHelper.HasRows(
				"SELECT c.name AS num FROM sys.tables AS t "
				+ "INNER JOIN sys.columns c ON t.object_id = c.object_id "
				+ "WHERE c.name = 'ExternalCode' AND t.name = 'Tasks'; ", con
			)) {
				// The column is nullable, so existing rows need no value.
				DataHelper.ExecuteNonQuery("ALTER TABLE dbo.Tasks ADD ExternalCode nvarchar(32) NULL", con);

				Main.Log.Log(
					Framework.LogType.Info, 104, Framework.LogLevel.Service,
					"Database upgrade (Tasks.ExternalCode).");
			}

			// update tables:
			// drop old composite keys, adding a new 'id' column, which is auto-incremented

			if (!DataHelper.HasRows(
				"SELECT c.name AS num FROM sys.tables AS t "
				+ "INNER JOIN sys.columns c ON t.object_id = c.object_id "
				+ "WHERE c.name = 'Id' AND t.name = 'TaskLinks';", con)) {

				// An older database may lack a constraint with this name, so it is dropped only
				// when sys.objects lists it.
				if (DataHelper.HasRows(
					"SELECT name FROM sys.objects WHERE name = 'PK_TaskLinks'; ", con
				)) {
					DataHelper.ExecuteNonQuery("ALTER TABLE dbo.TaskLinks DROP CONSTRAINT PK_TaskLinks", con);
				}

				// The old key has to go first because a table holds only one primary key; IDENTITY
				// then numbers the existing rows.
				DataHelper.ExecuteNonQuery("ALTER TABLE dbo.TaskLinks ADD Id INT NOT NULL IDENTITY PRIMARY KEY", con);

				Main.Log.Log(
					Framework.LogType.Info, 104, Framework.LogLevel.Service,
					"Database upgrade (TaskLinks.Id).");
			}

			// drop old composite keys, adding a new 'id' column, which is auto-incremented

			if (!DataHelper.HasRows(
				"SELECT c.name AS num FROM sys.tables AS t "
				+ "INNER JOIN sys.columns c ON t.object_id = c.object_id "
				+ "WHERE c.name = 'Id' AND t.name = 'TaskTags';", con)) {

				if (DataHelper.HasRows("SELECT name FROM sys.objects WHERE name = 'PK_TaskTags'; ", con)) {
					// Same sequence as for TaskLinks: drop the old key if it exists, then add an
					// identity key.
					DataHelper.ExecuteNonQuery("ALTER TABLE dbo.TaskTags DROP CONSTRAINT PK_TaskTags", con);
				}

				DataHelper.ExecuteNonQuery("ALTER TABLE dbo.TaskTags ADD Id INT NOT NULL IDENTITY PRIMARY KEY", con);

				Main.Log.Log(
					Framework.LogType.Info, 104, Framework.LogLevel.Service,
					"Database upgrade (TaskTags.Id).");
			}

			if (!open)
				con.Close();
		}

		/// <summary>
		/// Builds a connection to the default LocalDB instance that attaches the file at
		/// databasePath and uses Windows integrated security. MARS lets several readers stay open
		/// on one connection.
		/// </summary>
		private string GetSqlConnectionString() {
			var ssb = new SqlConnectionStringBuilder();
			ssb.DataSource = "(LocalDB)\\MSSQLLocalDB";
			ssb.AttachDBFilename = databasePath;
			ssb.MultipleActiveResultSets = true;
			ssb.IntegratedSecurity = true;
			ssb.ApplicationName = "EntityFramework";

			return ssb.ConnectionString;
		}

		private string GetEntityConnectionString() {
			// Parsing the SQL string through a builder normalizes it before it is embedded as the
			// provider part.
			var ecsb = new SqlConnectionStringBuilder(GetSqlConnectionString());

			var esb = new EntityConnectionStringBuilder();
			// The model's conceptual, storage and mapping parts are loaded from resources embedded
			// in the assemblies.
			esb.Metadata = "res://*/Data.csdl|res://*/Data.ssdl|res://*/Data.msl";
			esb.Provider = "System.Data.SqlClient";
			esb.ProviderConnectionString = ecsb.ConnectionString;

			return esb.ConnectionString;
		}

		/// <summary>
		/// Checks that LocalDB is installed and offers to install it if missing.
		/// </summary>
		protected void EnsureEngine() {

			// The setup log goes to the data directory; that folder is created just before msiexec
			// runs, so the log has somewhere to go.
			string logPath = Path.Combine(IOHelper.GetDataDirectory(false), "dbsetup.log");
			int version;
			string fullName = "";
			string name = "";

			// Nothing is checked once a connection has worked or the user has chosen to skip
			// LocalDB.
			if (LocalSettings.DbConnectionStatus == DbConnectionStatus.Working ||
				LocalSettings.LocalDbInstallation == LocalDbInstallations.UserSkip)
				return;

			try {
				version = GetMaxLocalDbVersion();

				// A result of 0 means no valid engine was found; it is below every threshold
				// below, so an install is offered.
				if (version <= 0)
					LocalSettings.LocalDbInstallation = LocalDbInstallations.NotDetected;

			} catch (Exception e) {
				// If the registry read throws, the error is shown and no install is offered.
				LocalSettings.LocalDbInstallation = LocalDbInstallations.NotDetected;
				Main.Prompt.ShowError(e);
				return;
			}

			if (!Environment.Is64BitOperatingSystem) {
				if (version < 12) { // on x86, the only targeted version
					name = "Microsoft SQL Server 2014 Express LocalDB";
					fullName = Path.Combine(IOHelper.GetAppDirectory(), "Media", "SqlLocalDb2014x86.msi");

					LocalSettings.LocalDbInstallation = LocalDbInstallations.NotDetected;
				} else {
					LocalSettings.LocalDbInstallation = LocalDbInstallations.Detected;
				}
			} else {
				// on x64, if we're running on Win 7 or Vista

				if (Environment.Is64BitOperatingSystem &&
					Environment.OSVersion.Version.Major <= 6 && Environment.OSVersion.Version.Minor <= 1) {
					if (version < 12) {
						name = "Microsoft SQL Server 2014 Express LocalDB";
						fullName = Path.Combine(IOHelper.GetAppDirectory(), "Media", "SqlLocalDb2014x64.msi");

						LocalSettings.LocalDbInstallation = LocalDbInstallations.NotDetected;
					} else {
						LocalSettings.LocalDbInstallation = LocalDbInstallations.Detected;
					}
				} else {
					if (version < 14) { // on x64, the most targeted version
						name = "Microsoft SQL Server 2017 Express LocalDB";
						fullName = Path.Combine(IOHelper.GetAppDirectory(), "Media", "SqlLocalDb2017.msi");

						LocalSettings.LocalDbInstallation = LocalDbInstallations.NotDetected;
					} else {
						LocalSettings.LocalDbInstallation = LocalDbInstallations.Detected;
					}
				}
			}

			// fullName is filled only when a branch above found the engine too old.
			if (fullName.Length > 0) {
				string s = "'Microsoft SQL Server Express LocalDb' has not been detected, but it's a necessary component for XPlan execution.";

				s += "\r\n\r\nDo you want XPlan to install '" + name + "' now?";
				if (Main.Prompt.AskWarningConfirmation(s, PromptAction.Yes)) {
					// The check runs only after the user agrees, so a missing setup file is
					// reported as an error instead of running msiexec on nothing.
					if (!File.Exists(fullName))
						throw new Exception("The required setup file is missing ('" + fullName + "').");

					// install SQL local server

					IOHelper.GetDataDirectory(true); // create folder, so we can log an error if needed

					var p = new Process();
					// /i installs the package and /l*v writes a verbose log; both paths are quoted
					// so spaces in them survive.
					p.StartInfo.Arguments = "/i \"" + fullName + "\" /l*v \"" + logPath + "\"";
					p.StartInfo.FileName = "msiexec";
					p.Start();
					// Blocks until msiexec exits so the connection retry in Init starts only after
					// the installer has finished.
					p.WaitForExit();

					// Installed is what makes Init retry the connection instead of rethrowing.
					LocalSettings.LocalDbInstallation = LocalDbInstallations.Installed;

				} else {
					s = "'Microsoft SQL Server Express LocalDb' not installed.";
					s += "\r\nYou can install it by downloading the setup from the Microsoft website.";

					// Declining the install aborts Init with this message.
					throw new Exception(s);
				}
			}
		}

		/// <summary>
		/// Returns the highest whole major version under HKLM Software\Microsoft\Microsoft SQL
		/// Server Local DB\Installed Versions, or 0 if any key on that path is absent. For example,
		/// subkeys "11.0" and "13.0" whose InstanceAPIPath files exist give 13.
		/// </summary>
		protected int GetMaxLocalDbVersion() {
			// note: can use 'sqllocaldb i' to list versions

			RegistryKey micr = Registry.LocalMachine.OpenSubKey("Software", false).OpenSubKey("Microsoft", false);
			if (micr == null)
				return 0;

			RegistryKey sql = micr.OpenSubKey("Microsoft SQL Server Local DB", false);
			if (sql == null)
				return 0;

			RegistryKey versions = sql.OpenSubKey("Installed Versions", false);
			if (versions == null)
				return 0;

			string[] names = versions.GetSubKeyNames();

			int max = 0;
			foreach (string name in names) {
				RegistryKey ver = versions.OpenSubKey(name, false);
				if (ver == null)
					continue;

				// test validity

				object oInstanceApiPath = ver.GetValue("InstanceAPIPath");
				// A version counts only when InstanceAPIPath is a string naming an existing file;
				// other entries are skipped.
				if (!(oInstanceApiPath is string && File.Exists((string)oInstanceApiPath)))
					continue;

				// get version

				if (!float.TryParse(name, NumberStyles.Float, CultureInfo.InvariantCulture, out var version))
					continue;

				var iVersion = (int)Math.Floor(version);
				if (iVersion > max)
					max = iVersion;
			}

			return max;
		}

		/// <summary>
		/// Copies each legacy table into the new context, keeping every Id so that links, tag
		/// links, states and types still point at the same rows. A few fields change name: the
		/// task's Name becomes Title, TaskId becomes WorkItemId, and a link's or state's Type
		/// becomes TypeColumn or TypeId.
		/// </summary>
		public void Migrate(BaseEntities from, DatabaseContext to) {
			foreach (var oSetting in from.Settings) {
				var newSetting = new XSetting();
				newSetting.Id = oSetting.Id;
				newSetting.Name = oSetting.Name;
				newSetting.Value = oSetting.Value;

				to.Settings.Add(newSetting);
			}

			// Loading the target sequences lets Find below see rows that are already stored, not
			// just the ones added in this run.
			to.Sequences.ToList();
			foreach (var oSequence in from.Sequences) {
				// NOTE: just in case they changed from editing the DB directly: normal state is 6 exists
				if (oSequence.Id == XSequence.DefaultSequenceId && to.Sequences.Find(XSequence.DefaultSequenceId) != null)
					continue;

				var newSequence = new XSequence();
				newSequence.Digits = oSequence.Digits;
				newSequence.Id = oSequence.Id;
				newSequence.Prefix = oSequence.Prefix;

				to.Sequences.Add(newSequence);
			}

			foreach (var oTaskType in from.TaskTypes) {
				var newTaskType = new XWorkItemType();
				newTaskType.BorderThickness = oTaskType.BorderThickness;
				newTaskType.ColorB = oTaskType.ColorB;
				newTaskType.ColorG = oTaskType.ColorG;
				newTaskType.ColorR = oTaskType.ColorR;
				newTaskType.Id = oTaskType.Id;
				newTaskType.Level = oTaskType.Level;
				newTaskType.Name = oTaskType.Name;
				newTaskType.SequenceId = oTaskType.SequenceId;

				to.WorkItemTypes.Add(newTaskType);
			}

			foreach (var oTaskState in from.TaskStates) {
				var newTaskState = new XWorkItemState();
				newTaskState.ColorB = oTaskState.ColorB;
				newTaskState.ColorG = oTaskState.ColorG;
				newTaskState.ColorR = oTaskState.ColorR;
				newTaskState.Id = oTaskState.Id;
				newTaskState.Name = oTaskState.Name;
				newTaskState.Order = oTaskState.Order;
				newTaskState.TypeId = oTaskState.Type;

				to.WorkItemStates.Add(newTaskState);
			}

			foreach (var oTag in from.Tags) {
				var newTag = new XTag();
				newTag.Highlight = oTag.Highlight;
				newTag.Id = oTag.Id;
				newTag.Name = oTag.Name;
				newTag.System = oTag.System;

				to.Tags.Add(newTag);
			}

			foreach (var oTask in from.Tasks) {
				var newWorkItem = new XWorkItem();
				newWorkItem.Description = oTask.Description;
				newWorkItem.DueDate = oTask.DueDate;
				// Each nullable effort value is wrapped in an Effort, and null stays null.
				newWorkItem.EffortMax = oTask.EffortMax.HasValue ? (Effort?)new Effort(oTask.EffortMax.Value) : null;
				newWorkItem.EffortMin = oTask.EffortMin.HasValue ? (Effort?)new Effort(oTask.EffortMin.Value) : null;
				newWorkItem.ChildrenEffortMax =
					oTask.ChildrenEffortMax.HasValue ? (Effort?)new Effort(oTask.ChildrenEffortMax.Value) : null;
				newWorkItem.ChildrenEffortMin =
					oTask.ChildrenEffortMin.HasValue ? (Effort?)new Effort(oTask.ChildrenEffortMin.Value) : null;
				newWorkItem.EndDate = oTask.EndDate;
				newWorkItem.ExternalCode = oTask.ExternalCode;
				newWorkItem.Id = oTask.Id;
				newWorkItem.Importance = oTask.Importance;
				newWorkItem.Need = oTask.Need;
				newWorkItem.Number = oTask.Number;
				newWorkItem.ParentsDueDate = oTask.ParentsDueDate;
				newWorkItem.ParentsEndDate = oTask.ParentsEndDate;
				newWorkItem.ParentsStartDate = oTask.ParentsStartDate;
				newWorkItem.RecordCreationDate = oTask.RecordCreationDate;
				newWorkItem.RecordEditDate = oTask.RecordEditDate;
				newWorkItem.SequenceId = oTask.SequenceId;
				newWorkItem.StartDate = oTask.StartDate;
				newWorkItem.StateId = oTask.StateId;
				newWorkItem.Title = oTask.Name;
				newWorkItem.TypeId = oTask.TypeId;
				newWorkItem.Urgency = oTask.Urgency;

				to.WorkItems.Add(newWorkItem);
			}

			foreach (var oTaskLink in from.TaskLinks) {
				var newWorkItemLink = new XWorkItemLink();
				newWorkItemLink.ChildId = oTaskLink.ChildId;
				newWorkItemLink.Id = oTaskLink.Id;
				newWorkItemLink.ParentId = oTaskLink.ParentId;
				newWorkItemLink.TypeColumn = oTaskLink.Type;

				to.WorkItemLinks.Add(newWorkItemLink);
			}

			foreach (var oTaskTag in from.TaskTags) {
				var newWorkItemTagLink = new XWorkItemTagLink();
				newWorkItemTagLink.Id = oTaskTag.Id;
				newWorkItemTagLink.TagId = oTaskTag.TagId;
				newWorkItemTagLink.WorkItemId = oTaskTag.TaskId;

				to.WorkItemTagLinks.Add(newWorkItemTagLink);
			}

			foreach (var oView in from.Views) {
				var newView = new XView();
				newView.Filter = oView.Filter;
				newView.Id = oView.Id;
				newView.Name = oView.Name;

				to.Views.Add(newView);
			}

			// Nothing reaches the target until this one SaveChanges, which inserts every added
			// entity.
			to.SaveChanges();
		}

	}

}
