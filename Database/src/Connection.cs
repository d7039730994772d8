/*
 * Contract for a database driver: transactions, queries with positional parameters, listing
 * tables, reading and migrating table structures, and backing the database up to and from a file.
 */
namespace Database
{
	//Connection interface
	public interface Connection
	{
		//Transaction
		public void StartTransaction();
		public void CommitTransaction();
		public void RollbackTransaction();

		//Query
		public ResultSet Query( string Query );
		public ResultSet Query( string Query, QueryParams Params );

		//Schema
		public List<string> GetTables();
		public bool TableExists(string Table);

		//Structure
		public TableStructure GetTableStructure(string Table);
		public void CreateOrUpdateTable(string Table, TableStructure Structure);

		//Backup
		public string ExportBackup();
		public void ImportBackup(string File);
	}
}
