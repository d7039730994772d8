/*
 * Pulls a database snapshot from the platform API and applies it to a local connection. Sync
 * downloads a base64 zip holding a structure JSON, a sync-time text and one data entry per table;
 * it creates or updates every table from the structure, replaces rows from each data entry, then
 * stores the new timestamp locally and sends it back to the server. The structure JSON is also
 * saved as a local population file, which DatabasePopulated later compares against the live table
 * structures. The static IsSyncing flag and the two events bracket each run, and forced runs
 * happen inside one transaction.
 */
using Database;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Platform {
    public class DatabaseSync {
        /// <summary>
        /// True from the start of a Sync call until its finally block, so it is reset after a
        /// failure too.
        /// </summary>
        public static bool IsSyncing = false;

        public static event SyncEvent BeforeSyncStart;

        public static event SyncEvent OnSyncFinished;

        /// <summary>
        /// These overloads fill in a non-forced run, the default connection and a callback that
        /// ignores progress, then call the full Sync.
        /// </summary>
        public static async Task Sync() {
            await Sync(false, Database.Database.Default(), (Progress, Table, Percentage) => {});
        }
        public static async Task Sync(SyncStateCallback Callback) {
            await Sync(false, Database.Database.Default(), Callback);
        }

        public static async Task Sync(bool Force) {
            await Sync(Force, Database.Database.Default(), (Progress, Table, Percentage) => {});
        }
        public static async Task Sync(bool Force, SyncStateCallback Callback) {
            await Sync(Force, Database.Database.Default(), Callback);
        }
        public static async Task Sync(bool Force, Connection Database) {
            await Sync(Force, Database, (Progress, Table, Percentage) => {});
        }
        public static async Task Sync(bool Force, Connection Database, SyncStateCallback Callback) {
            bool InTransaction = false;
            try {
                IsSyncing = true;
                BeforeSyncStart?.Invoke();

                // Only forced runs get a transaction; a normal run writes straight to the
                // connection.
                if (Force) {
                    Database.StartTransaction();
                    InTransaction = true;
                }

                
                await PlatformAPI.LoadLocationInformation();

                Callback(DatabaseSyncProgress.Download, "", 0);

                // The server gets the force flag as 1 or 0 plus the stored last-sync timestamp,
                // and answers with the zip as base64 text.
                byte[] Response = Convert.FromBase64String((string)await PlatformAPI.Request("syncDatabase", new APIParameters { Force ? 1 : 0, GetLastSyncTimestamp() }));

                Callback(DatabaseSyncProgress.Download, "", 100);
                
                // The bytes go through a temporary file because ZipFile.OpenRead opens an archive
                // by path.
                string TempFilePath = Path.GetTempFileName();

                SafeFileWrite.SafeFileWrite.WriteAllBytes(TempFilePath, Response);

                ZipArchive ZipArchive = ZipFile.OpenRead(TempFilePath);


                // Both metadata entries must be present before anything is written.
                if (ZipArchive.GetEntry("__databaseStructure.json") == null || ZipArchive.GetEntry("__syncTime.txt") == null) {
                    throw new PlatformException("This is not an valid database file", "INVALID_DATABASE_FILE");
                }


                JObject DatabaseStructure = JsonConvert.DeserializeObject<dynamic>(ReadFileFromZipArchive(ZipArchive, "__databaseStructure.json"));

                // Tables are created or updated before any rows are imported, so the data files
                // find their columns in place.
                await InstallDatabase(DatabaseStructure, Database, Callback);

                foreach (ZipArchiveEntry EntryFile in ZipArchive.Entries) {
                    // Every other entry is table data, and the table name is the entry name minus
                    // its last four characters, so "Orders.dat" imports into table Orders.
                    if (!EntryFile.Name.Equals("__databaseStructure.json") && !EntryFile.Name.Equals("__syncTime.txt")) {
                        ImportTableData(EntryFile.Name.Substring(0, EntryFile.Name.Length - 4), EntryFile, Database, Callback);
                    }
                }

                string Timestamp = ReadFileFromZipArchive(ZipArchive, "__syncTime.txt");

                // The timestamp is saved only after every table imported, so a failed run keeps
                // the old timestamp and the next run asks from the same point.
                SaveLastSyncTimestamp(Timestamp);
                await PlatformAPI.Request("saveSyncTimestamp", new APIParameters { Timestamp });

                // The archive is closed first so the temporary file is no longer held open when it
                // is deleted.
                ZipArchive.Dispose();
                File.Delete(TempFilePath);

                // Written only after a run gets this far, so DatabasePopulated never checks
                // against a structure whose data was not imported.
                SafeFileWrite.SafeFileWrite.WriteAllText(GetPopulationFile(), DatabaseStructure.ToString());

                if (Force) {
                    Database.CommitTransaction();
                    InTransaction = false;
                }

                // Listeners reload from the database, so they are told once the data is committed.
                OnSyncFinished?.Invoke();

                Callback(DatabaseSyncProgress.Complete, "", 100);
            }
            catch(Exception ex) {
                Console.WriteLine("Exception occured while syncing the database: " + ex.Message);
                // A failed forced sync leaves nothing half written, and the caller sees the error.
                if (InTransaction) {
                    Database.RollbackTransaction();
                }
                // Listeners and the callback get the same finish signals as on success before the
                // exception is rethrown.
                OnSyncFinished?.Invoke();
                Callback(DatabaseSyncProgress.Complete, "", 100);
                throw;
            }
            finally {
                IsSyncing = false;
            }
        }


        private static string ReadFileFromZipArchive(ZipArchive ZipArchive, string File) {
            return ReadTextFromZipEntry(ZipArchive.GetEntry(File));
        }

        private static string ReadTextFromZipEntry(ZipArchiveEntry Entry) {
            StreamReader StreamReader = new StreamReader(Entry.Open());
            return StreamReader.ReadToEnd();
        }

        /// <summary>
        /// Each top-level property of the structure JSON is a table name whose value maps column
        /// names to column settings; progress is reported as 0 then 100 per table.
        /// </summary>
        private static async Task InstallDatabase(JObject Response, Connection Database, SyncStateCallback Callback) {
            foreach (dynamic Table in Response.Properties().Select(Property => Property.Name).ToList()) {
                Callback(DatabaseSyncProgress.CreateTable, Table, 0);
                Database.CreateOrUpdateTable(Table, CreateTableStructure(Response[Table]));
                Callback(DatabaseSyncProgress.CreateTable, Table, 100);
            }
        }

        /// <summary>
        /// Used both when installing tables and when DatabasePopulated compares them, so both sides
        /// build their column settings the same way. Length stays null when the JSON has no length,
        /// and the default is normalised by ConvertDefault and trimmed.
        /// </summary>
        private static TableStructure CreateTableStructure(JObject Columns) {
            TableStructure TableStructure = new TableStructure();

            foreach (dynamic Column in Columns.Properties().Select(Property => Property.Name).ToList()) {
                TableStructureColumn TableColumn = new TableStructureColumn {
                    ColumnName = Column,
                    DataType = (string)Columns[Column]["dataType"],
                    Length = Columns[Column]["length"] != null ? (double)Columns[Column]["length"] : null,
                    PrimaryKey = (bool)Columns[Column]["primaryKey"],
                    AutoIncrement = (bool)Columns[Column]["autoIncrement"],
                    Unique = (bool)Columns[Column]["unique"],
                    Default = ConvertDefault((string)Columns[Column]["default"]).Trim(),
                    Deleted = (bool)Columns[Column]["deleted"]
                };

                TableStructure.Add(Column, TableColumn);
            }

            return TableStructure;
        }

        /// <summary>
        /// Numeric defaults are normalised through int, then double, so equal numbers compare the
        /// same text form whatever the culture; anything unparsable, including null, is kept as
        /// text, with null becoming an empty string.
        /// </summary>
        private static string ConvertDefault(string Default) {
            try {
                // " 7 " parses as int and gives "7"; "1.50" fails as int and gives "1.5" as
                // double; "now()" fails both and is kept as is.
                int IntValue = int.Parse(Default, CultureInfo.InvariantCulture);
                return IntValue.ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception) {
                try {
                    double DoubleValue = double.Parse(Default, CultureInfo.InvariantCulture);
                    return DoubleValue.ToString(CultureInfo.InvariantCulture);
                }
                catch (Exception) {
                    return Default ?? "";
                }
            }
        }

        /// <summary>
        /// The data entry is a JSON array whose first element lists the column names and whose
        /// later elements are rows with values in that column order.
        /// </summary>
        private static void ImportTableData(string Table, ZipArchiveEntry DataFile, Connection Database, SyncStateCallback Callback) {
            Callback(DatabaseSyncProgress.InsertData, Table, 0);
            JArray Data = JsonConvert.DeserializeObject<JArray>(ReadTextFromZipEntry(DataFile));

            JArray Columns = (JArray)Data.First;
            string ColumnString = "";

            foreach (string Column in Columns) {
                // Backticks inside a name are doubled so the name stays one quoted identifier.
                ColumnString += "`" + Column.Replace("`", "``") + "`,";
            }

            // REPLACE INTO overwrites any existing row with the same key. One "?" per column, so
            // three columns give "VALUES(?, ?, ?)".
            string Query = "REPLACE INTO `" + Table.Replace("`", "``") + "` (" + ColumnString.Substring(0, ColumnString.Length - 1) + ") VALUES(?" + String.Concat(Enumerable.Repeat(", ?", Columns.Count - 1)) + ")";

            
            // Rows per reported percent: 500 rows give a step of 5, and row 500 reports 100. Below
            // 100 rows the division yields 0, which is raised to 1 so the modulo never divides by
            // zero.
            int PercentageStep = ((Data.Count - 1) / 100);
            PercentageStep = PercentageStep == 0 ? 1 : PercentageStep;

            // Starts at 1 because element 0 holds the column names.
            for (int i = 1; i < Data.Count; i++) {
                if (i%PercentageStep == 0) {
                    Callback(DatabaseSyncProgress.InsertData, Table, (i / PercentageStep));
                }

                Database.Query(Query, JArrayToQueryParams((JArray)Data[i]));
            }

            Callback(DatabaseSyncProgress.InsertData, Table, 100);
        }

        /// <summary>
        /// Integers bind as long, floats as double and JSON null as null; every other token type,
        /// such as strings or booleans, goes through the string cast.
        /// </summary>
        private static QueryParams JArrayToQueryParams(JArray JArray) {
            QueryParams Params = new QueryParams();

            foreach (JValue Value in JArray) {
                switch (Value.Type) {
                    case JTokenType.Integer:
                        Params.Add((long) Value);
                        break;

                    case JTokenType.Float:
                        Params.Add((double) Value);
                        break;

                    case JTokenType.Null:
                        Params.Add(null);
                        break;

                    default:
                        Params.Add((string) Value);
                        break;
                }
            }

            return Params;
        }

        private static string GetLastSyncFile() {
            // The file lives under the user's application data folder, in a subfolder named after
            // the app domain's friendly name.
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDomain.CurrentDomain.FriendlyName), "LastSync.txt");
        }

        private static string GetPopulationFile() {
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDomain.CurrentDomain.FriendlyName), "DatabasePopulation.json");
        }

        public static string GetLastSyncTimestamp() {
            string File = GetLastSyncFile();

            if (System.IO.File.Exists(File)) {
                return System.IO.File.ReadAllText(File);
            }
            // With no saved file, a first run sends this fixed value as its last-sync timestamp.
            return "1970-01-01 01:00:00";
        }

        private static void SaveLastSyncTimestamp(string Timestamp) {
            SafeFileWrite.SafeFileWrite.WriteAllText(GetLastSyncFile(), Timestamp);
        }

        public static bool DatabasePopulated() {
            return DatabasePopulated(Database.Database.Default());
        }
        /// <summary>
        /// Returns true only if the population file exists and every table listed in it exists with
        /// a structure equal to the one rebuilt from the file; the first missing or differing table
        /// returns false.
        /// </summary>
        public static bool DatabasePopulated(Connection Database) {
            string Population = GetPopulationFile();
            if(!System.IO.File.Exists(Population)) {
                return false;
            }

            JObject Structure = JsonConvert.DeserializeObject<dynamic>(System.IO.File.ReadAllText(Population));

            foreach (dynamic Table in Structure.Properties().Select(Property => Property.Name).ToList()) {
                dynamic TableMissing = !Database.TableExists(Table);

                // A missing table short-circuits, so GetTableStructure is only called for tables
                // that exist.
                if (TableMissing || !CreateTableStructure(Structure[Table]).Equals(Database.GetTableStructure(Table))) {
                    return false;
                }
            }

            return true;
        }
    }
}
