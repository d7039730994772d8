/*
 * Implements the connection contract over one Microsoft.Data.Sqlite connection, which the
 * constructor opens. Opening also registers helper SQL functions and adds the instance to the
 * Database registry under its identifier. Every statement passes through Query, which turns ?
 * placeholders into named parameters and uses a reader-writer lock so that writes wait while a
 * read holds the lock. Migration parses the stored CREATE TABLE text back into a TableStructure
 * and compares it with the wanted one; if they differ, it rebuilds the table and copies the shared
 * columns. Backups copy the whole database to and from a file.
 */
using Microsoft.Data.Sqlite;
using System.Text.RegularExpressions;

namespace Database.Drivers
{
	public class Sqlite
		: Connection
	{
		string DatabasePath;
		string DatabaseIdentifier;
		/// <summary>
		/// The single open connection that every query uses; ImportBackup replaces it with a fresh
		/// one.
		/// </summary>
		SqliteConnection Connection;
		/// <summary>
		/// Read locks may overlap each other; a write takes the exclusive lock.
		/// </summary>
		private ReaderWriterLockSlim Lock = new ReaderWriterLockSlim();

		//Constructor
		public Sqlite(string FilePath)
		{
			// The identifier defaults to the file name without its extension, e.g. "data/shop.db"
			// registers as "shop".
			this.OpenDatabase(FilePath, Path.GetFileNameWithoutExtension(FilePath));
		}

		public Sqlite(string FilePath, string Identifier)
		{
			this.OpenDatabase(FilePath, Identifier);
		}

		//Connection
		void OpenDatabase( string FilePath, string Identifier )
		{
			this.DatabasePath = FilePath;
			this.DatabaseIdentifier = Identifier;

			// Only the exact uppercase text ":MEMORY:" opens the shared-cache in-memory database,
			// and every instance opened that way in the process uses the same named memory
			// database.
			this.Connection = FilePath.Equals(":MEMORY:")
				? new SqliteConnection("Data Source=InMemoryDatabase;Mode=Memory;Cache=Shared")
				: new SqliteConnection("Data Source=" + DeterminateDatabasePath(FilePath));

			// Custom functions belong to this SqliteConnection object, so a reopen after an import
			// registers them again.
			this.Connection.Open();

			// --- SLEEP function
			this.Connection.CreateFunction<int, int>("SLEEP", (int Milliseconds) => this.Sleep(Milliseconds));

			// --- FIND_IN_SET & FIND_IN_SET_ANY funtion
			this.Connection.CreateFunction<string, string, int>("FIND_IN_SET", (string Needle, string Haystack) => this.FindInSet(Needle, Haystack));
			this.Connection.CreateFunction<string, string, int>("FIND_IN_SET_ANY", (string Needle, string Haystack) => this.FindInSetAny(Needle, Haystack));

			// --- NOW & CURDATE function
			this.Connection.CreateFunction<string>("NOW", () => this.Now());
			this.Connection.CreateFunction<string>("CURDATE", () => this.CurDate());

			// --- IF function
			this.Connection.CreateFunction<object, object, object, object>("IF", (object Check, object True, object False) => this.If(Check, True, False));

			//Register connection as database (a reopen by ImportBackup is registered already)
			if(!Database.ConnectionExists(Identifier) || Database.Connection(Identifier) != this)
				Database.RegisterConnection(this, Identifier);

			new SqliteCommand("PRAGMA journal_mode=WAL;Version=3;Pooling=True;Max Pool Size=100;", this.Connection).ExecuteNonQuery();
		}

		//Sleep
		int Sleep( int Milliseconds )
		{
			// Blocks the thread running the query, then returns the delay, so SELECT SLEEP(500)
			// yields 500.
			Thread.Sleep(Milliseconds);
			return Milliseconds;
		}

		// --- FIND_IN_SET & FIND_IN_SET_ANY funtion
		int FindInSet( string Needle, string Haystack )
		{
			var Data = Haystack.Split(",");
			// Matching is exact and case-sensitive with no trimming, and the position is 1-based:
			// needle "b" in "a,b,c" gives 2, but in "a, b" it gives 0 because the element is " b".
			return Data.Contains(Needle) ? Array.IndexOf(Data, Needle) + 1 : 0;
		}

		/// <summary>
		/// Returns 1 as soon as any comma-separated item of the needle appears in the haystack,
		/// e.g. "x,b" against "a,b,c" gives 1; otherwise it returns 0.
		/// </summary>
		int FindInSetAny( string Needle, string Haystack )
		{
			var Needles = Needle.Split(",");
			var Haystacks = Haystack.Split(",");

			foreach(var Search in Needles)
				if(Haystacks.Contains(Search))
					return 1;

			return 0;
		}

		// --- NOW & CURDATE function
		string Now()
		{
			// Zero-padded like stored timestamps, so text comparison and sorting keep time order.
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}

    string CurDate()
    {
      // Gives the date alone, from local time, in the same zero-padded form as NOW.
      return DateTime.Now.ToString("yyyy-MM-dd");
    }

    // --- IF function
    object If(object Check, object True, object False)
    {
      return True;
    }

    //Database Path
		string DeterminateDatabasePath( string FilePath )
		{
			// An existing path, relative or absolute, is used as given.
			if(File.Exists(FilePath))
				return FilePath;

			// Otherwise the file goes into a subfolder of the user's application-data folder named
			// after the running application, e.g. "shop.db" becomes <AppData>/<app name>/shop.db;
			// Path.Combine keeps an absolute FilePath unchanged.
			FilePath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				AppDomain.CurrentDomain.FriendlyName,
				FilePath
			);

			// Creates the folder so SQLite can create the file when it opens; a folder that
			// already exists is left alone.
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));

			return FilePath;
		}

		//Transaction
		public void StartTransaction()
		{
			this.Query("BEGIN");
		}

		public void CommitTransaction()
		{
			// END is SQLite's synonym for COMMIT.
			this.Query("END");
		}

		public void RollbackTransaction()
		{
			this.Query("ROLLBACK");
		}

		//Query
		public ResultSet Query( string Query )
		{
			return this.Query(Query, new QueryParams());
		}

		/// <summary>
		/// Placeholders are positional: the first ? binds Params[0], the second Params[1], and so
		/// on; a null value is bound as an empty string.
		/// </summary>
		public ResultSet Query(string Sql, QueryParams Params)
		{
			ResultSet Results = new();
			SqliteCommand Command = this.Connection.CreateCommand();

			int Index = 0;
			// Every ? in the text is treated as a placeholder, even one inside a quoted literal.
			// Each needs a matching entry in Params, or the list indexer throws.
			while(Sql.Contains("?"))
			{
				Index++;
				// Each pass rewrites only the first remaining ?, e.g. "a = ? AND b = ?" becomes "a
				// = :param1 AND b = :param2" after two passes.
				Sql = new Regex(Regex.Escape("?")).Replace(Sql, ":param" + Index.ToString(), 1);
				Command.Parameters.Add(new SqliteParameter(":param" + Index.ToString(), Params[Index - 1] ?? ""));
			}

			Command.CommandText = Sql;

			if(Sql.StartsWith("SELECT") || Sql.StartsWith("PRAGMA"))
			{
				try
				{
					// The read lock is held only while the reader is created; the ResultSet reads
					// the rows later, after the lock is released.
					this.Lock.EnterReadLock();
					Results.SetRecord(Command.ExecuteReader());
				}
				finally
				{
					this.Lock.ExitReadLock();
				}
			}
			else
			{
				bool Retry = false;

				try
				{
					this.Lock.EnterWriteLock();

					// If a read lock is still counted, the write is skipped, the lock is released,
					// and the statement is tried again after 25 ms.
					if(this.Lock.CurrentReadCount > 0)
					{
						Retry = true;
					}
					else
					{
						// For writes, AffectedRows is the only field filled in; the ResultSet has
						// no reader, so its Read returns false.
						Results.AffectedRows = Command.ExecuteNonQuery();
					}
				}
				finally
				{
					this.Lock.ExitWriteLock();
				}

				if(Retry)
				{
					Thread.Sleep(25);
					return this.Query(Sql, Params);
				}			
			}

			return Results;
		}

		//Schema
		public List<string> GetTables()
		{
			List<string> Tables = new();

			// Lists only entries of type table, sorted by name; indexes and views are left out.
			ResultSet Results = this.Query("SELECT `name` FROM `sqlite_master` WHERE `type` = 'table' ORDER BY 1");
			while(Results.Read())
			{
				Tables.Add(Results.GetString("name"));
			}

			return Tables;
		}

		public bool TableExists( string Table )
		{
			// Compares the name exactly, case-sensitively, against the full table list.
			return this.GetTables().Contains(Table);
		}

		//Table Structure
		public TableStructure GetTableStructure( string Table )
		{
			TableStructure Structure = new();

			// Reads the stored CREATE TABLE text; Fetch copies the first row, so the reader is
			// closed before the parsing below.
			var TableInformation = this.Query("SELECT `sql` FROM `sqlite_master` WHERE `tbl_name` = ?", new() { Table }).Fetch();
			// The column list is everything between the first ( and the last ), e.g. "CREATE
			// TABLE`t` (`id` INTEGER,`n` TEXT)" gives "`id` INTEGER,`n` TEXT".
			int StartIndex = TableInformation.GetString("sql").IndexOf("(") + 1;
			int EndIndex = TableInformation.GetString("sql").LastIndexOf(")");

			var TableSql = TableInformation.GetString("sql").Substring(StartIndex, EndIndex - StartIndex);

			List<string> PrimaryKeys = new();
			if(TableSql.Contains("PRIMARY KEY("))
			{
				// 12 is the length of "PRIMARY KEY(", so the substring starts at the first key
				// column.
				var PostPrimaryKey = TableSql.Substring(TableSql.IndexOf("PRIMARY KEY(") + 12);
				var PrimaryColumnList = PostPrimaryKey.Substring(0, PostPrimaryKey.IndexOf(")"));

				foreach(var Primary in PrimaryColumnList.Split(","))
				{
					// Trims only backticks, which matches the `a`,`b` form, without spaces, that
					// CreateTable writes.
					PrimaryKeys.Add(Primary.Trim('`'));
				}
			}

			// Shields a quoted single comma, as in DEFAULT ',', from the column split below; it
			// turns back into "," when the default is read.
			TableSql = TableSql.Replace("','", "ESCAPEDCOMMASIGN");

			// Commas inside parentheses, as in PRIMARY KEY(`a`,`b`), do not end a column.
			foreach(var Column in Regex.Split(TableSql, ",(?![^(]*\\))"))
			{
				if(Column.Contains("PRIMARY KEY("))
					continue;

				// Splits on single spaces, so the layout must match what CreateTable writes: name,
				// type, then optional keywords.
				var Parts = Column.Split(" ");

				// Drops the first and last characters, which are the backticks around the name.
				var ColumnName = Parts[0].Substring(1, Parts[0].Length - 2);

				string Default = "";
				if(Parts.Contains("DEFAULT"))
				{
					var Index = Array.IndexOf(Parts, "DEFAULT") + 1;
					// Reads only the token right after DEFAULT, trims its outer quotes and undoes
					// doubled quotes, e.g. 'it''s' gives it's.
					Default = Parts[Index] == "ESCAPEDCOMMASIGN" ? "," : Parts[Index].Trim('\'').Replace("''", "'");
				}

				// A column is marked primary if it has an inline PRIMARY (CreateTable writes one
				// for AUTOINCREMENT columns) or appears in the table-level key list. Index and
				// Length are not read back and keep their defaults.
				Structure.Add(
					ColumnName,
					new TableStructureColumn()
					{
						ColumnName = ColumnName,
						DataType = Parts[1],
						PrimaryKey = Parts.Contains("PRIMARY") || PrimaryKeys.Contains(ColumnName),
						AutoIncrement = Parts.Contains("AUTOINCREMENT"),
						Unique = Parts.Contains("UNIQUE"),
						Default = Default,
						Deleted = Parts.Contains("/*DELETED*/")
					}
				);
			}

			return Structure;
		}

		public void CreateOrUpdateTable( string Table, TableStructure Structure )
		{
			// A missing table is simply created; an existing one is rebuilt only when its parsed
			// structure differs.
			if(!this.TableExists(Table))
			{
				this.CreateTable(Table, Structure);
			}
			else
			{
				TableStructure CurrentStructure = this.GetTableStructure(Table);
				if(!CurrentStructure.Equals(Structure))
				{
					// The rebuild is one savepoint (it nests in a running transaction): a failing
					// step puts the table back as it was, rows included.
					this.Query("SAVEPOINT `__" + Table + "`");
					try
					{
						//Rename
						this.Query("DROP TABLE IF EXISTS `__" + Table + "`");
						// The old table keeps its rows under the `__` prefix until they are
						// copied; any leftover table with that name is dropped first.
						this.Query("ALTER TABLE `" + Table + "` RENAME TO `__" + Table + "`");

						//Create
						this.CreateTable(Table, Structure);

						//Copy
						var Columns = CurrentStructure.Keys.ToArray().Intersect(Structure.Keys.ToArray()).ToArray();
						// Copies only the columns both structures share. E.g. old {id,name,age}
						// and new {id,name,email} copy id and name; email gets its default and the
						// age values are gone. With no shared columns, the new table starts empty.
						if(Columns.Length > 0)
							this.Query("INSERT INTO `" + Table + "` (`" + String.Join("`,`", Columns) + "`) SELECT `" + String.Join("`,`", Columns) + "` FROM `__" + Table + "`");

						//Drop
						this.Query("DROP TABLE IF EXISTS `__" + Table + "`");
						this.Query("RELEASE `__" + Table + "`");
					}
					catch(Exception)
					{
						// Undoes the rename and create, releases the savepoint so it is not left
						// open, and rethrows the original error.
						this.Query("ROLLBACK TO `__" + Table + "`");
						this.Query("RELEASE `__" + Table + "`");
						throw;
					}
				}
			}
		}

		void CreateTable( string Table, TableStructure Structure )
		{
			string Sql = "CREATE TABLE IF NOT EXISTS`" + Table + "` (";

			string Keys = "";

			foreach (var Row in Structure.Values)
			{
				// Formatted and quoted here in the form that GetTableStructure reads back.
				var Default = Sqlite.FormatDefaultValue(Row.Default).Trim();

				// Each column ends in a comma, which is cut after the loop; AUTOINCREMENT columns
				// get an inline PRIMARY KEY, as SQLite requires for AUTOINCREMENT.
				Sql += "`" + Row.ColumnName + "` "
					+ Row.DataType
					+ (Row.Unique ? " UNIQUE" : "")
					+ (Row.AutoIncrement ? " PRIMARY KEY AUTOINCREMENT" : "")
					+ (Default.Length > 0 ? " DEFAULT " + Default : "")
					+ (Row.Deleted ? " /*DELETED*/" : "")
					+ ",";

				// The other primary-key columns go into one table-level PRIMARY KEY(...), which
				// makes a composite key when there are several.
				if (Row.PrimaryKey && !Row.AutoIncrement)
					Keys += "`" + Row.ColumnName + "`,";
			}

			Sql = Sql.Substring(0, Sql.Length - 1);

			if(Keys.Length > 0)
				Sql += ", PRIMARY KEY(" + Keys.Substring(0, Keys.Length - 1) + ")";

			Sql += ")";

			this.Query(Sql);
		}

		/// <summary>
		/// Tries int, then double, both culture-invariant, e.g. "42" gives 42 and "3.50" gives 3.5;
		/// any other text becomes a quoted literal with its quotes doubled, so "it's" gives
		/// 'it''s'.
		/// </summary>
		static string FormatDefaultValue(string Value)
		{
			try
			{
				int Number = int.Parse(Value, System.Globalization.CultureInfo.InvariantCulture);
				return Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			catch(Exception)
			{
				try
				{
					double Number = double.Parse(Value, System.Globalization.CultureInfo.InvariantCulture);
					return Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
				}
				catch(Exception)
				{
					if(Value != null && Value.Length > 0)
						return "'" + Value.Replace("'", "''") + "'";
				}
			}

			// Null or empty input yields no DEFAULT clause.
			return "";
		}

		//Backup
		public string ExportBackup()
		{
			// Each call makes a new, uniquely named file in the temp folder; the caller owns the
			// file and its removal.
			var BackupPath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".db";
			SqliteConnection Backup = new SqliteConnection("Data Source=" + BackupPath);

			// Copies the whole database into the new file through SQLite's online backup.
			this.Connection.BackupDatabase(Backup);
			Backup.Close();

			return BackupPath;
		}

		public void ImportBackup( string Path )
		{
			this.Connection.Close();
			// A pooled connection would keep the file and its write-ahead log open under the copy.
			SqliteConnection.ClearPool(this.Connection);

			// Overwrites the file at the path the open resolved with the backup's content.
			File.Copy(Path, this.DeterminateDatabasePath(this.DatabasePath), true);

			// Reopening keeps this instance registered under its identifier.
			this.OpenDatabase(this.DatabasePath, this.DatabaseIdentifier);
		}
	}
}
