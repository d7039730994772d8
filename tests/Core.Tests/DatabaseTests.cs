/*
 * Tests against the SQLite driver, each on a new empty file named by a GUID. The constructor
 * registers the connection under the file's base name. Query binds QueryParams positionally to the
 * question marks. Fetch and FetchAll map columns onto DAO properties by name, turning JSON text
 * into lists. Further tests cover table structures read back from the file and backups restored
 * over newer rows.
 */
using Database;
using Database.Drivers;
using Microsoft.Data.Sqlite;
using Xunit;

public class DatabaseTests
{
    public class ItemDAO
    {
        public int item_itemId { get; set; }
        public string item_description { get; set; }
        public double item_price { get; set; }
        public List<string> item_tags { get; set; }
    }

    [Fact]
    public void QueriesWithParametersFillTheDAO()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        // The empty file is created before the driver opens it.
        File.WriteAllBytes(file, []);
        var db = new Sqlite(file, Path.GetFileNameWithoutExtension(file));
        // Connection looks the driver up by the name it was registered under and returns that same
        // instance.
        Assert.Same(db, Database.Database.Connection(Path.GetFileNameWithoutExtension(file)));

        db.Query("CREATE TABLE `Items` (`item_itemId` INTEGER PRIMARY KEY, `item_description` TEXT, `item_price` REAL, `item_tags` TEXT)");
        // The tags are stored as JSON text and read back as a List<string>.
        var insert = db.Query("INSERT INTO `Items` VALUES (?, ?, ?, ?)", new QueryParams([7, "Cola", 1.85, "[\"drink\",\"cold\"]"]));
        Assert.Equal(1, insert.AffectedRows);
        db.Query("REPLACE INTO `Items` VALUES (?, ?, ?, ?)", new QueryParams([8, null, 0.5, "[]"]));

        var item = db.Query("SELECT * FROM `Items` WHERE `item_itemId` = ?", new QueryParams([7])).Fetch<ItemDAO>();
        Assert.Equal("Cola", item.item_description);
        Assert.Equal(1.85, item.item_price);
        Assert.Equal(["drink", "cold"], item.item_tags);

        // A null parameter is stored as an empty string; a missing row gives an empty DAO.
        Assert.Equal("", db.Query("SELECT * FROM `Items` WHERE `item_itemId` = ?", new QueryParams([8])).Fetch<ItemDAO>().item_description);
        Assert.Equal(0, db.Query("SELECT * FROM `Items` WHERE `item_itemId` = ?", new QueryParams([9])).Fetch<ItemDAO>().item_itemId);
        Assert.Equal(2, db.Query("SELECT * FROM `Items` ORDER BY `item_itemId`").FetchAll<ItemDAO>().Count);

        // A query on a table that does not exist surfaces as SqliteException.
        Assert.Throws<SqliteException>(() => db.Query("SELECT * FROM `Missing`"));
    }

    static Sqlite Open()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        File.WriteAllBytes(file, []);
        return new Sqlite(file, Path.GetFileNameWithoutExtension(file));
    }

    /// <summary>
    /// The count is aliased as n so that GetInt can read it by name.
    /// </summary>
    static int Count(Sqlite db, string Table) => db.Query("SELECT COUNT(*) AS `n` FROM `" + Table + "`").Fetch().GetInt("n");

    [Fact]
    public void TablesReadBackTheirStructureAndAFailedRebuildKeepsTheRows()
    {
        var db = Open();
        // shop and code together form the primary key. The column marked Deleted is part of the
        // structure that is compared with the one read back.
        var structure = new TableStructure
        {
            ["shop"] = new() { ColumnName = "shop", DataType = "INTEGER", PrimaryKey = true, Default = "" },
            ["code"] = new() { ColumnName = "code", DataType = "TEXT", PrimaryKey = true, Default = "" },
            ["name"] = new() { ColumnName = "name", DataType = "TEXT", Default = "-" },
            ["old"] = new() { ColumnName = "old", DataType = "TEXT", Default = "", Deleted = true },
        };
        db.CreateOrUpdateTable("Codes", structure);
        Assert.True(structure.Equals(db.GetTableStructure("Codes")));

        // Making name unique fails on the rows that share it: the table stays as it was.
        db.Query("INSERT INTO `Codes` (`shop`, `code`) VALUES (1, 'A'), (1, 'B')");
        var unique = new TableStructure();
        foreach (var column in structure)
            unique[column.Key] = column.Value with { Unique = column.Key == "name" };
        Assert.Throws<SqliteException>(() => db.CreateOrUpdateTable("Codes", unique));
        // After the failed rebuild, both the structure and the two rows are as they were.
        Assert.True(structure.Equals(db.GetTableStructure("Codes")));
        Assert.Equal(2, Count(db, "Codes"));
    }

    [Fact]
    public void ImportBackupRestoresTheExportedRows()
    {
        var db = Open();
        db.Query("CREATE TABLE `Counts` (`n` INTEGER)");
        db.Query("INSERT INTO `Counts` VALUES (1)");
        var backup = db.ExportBackup();
        db.Query("INSERT INTO `Counts` VALUES (2)");

        // The restore replaces the rows instead of adding to them: row 2 is gone, leaving 1 row,
        // and a later insert brings the count to 2.
        db.ImportBackup(backup);
        Assert.Equal(1, Count(db, "Counts"));
        db.Query("INSERT INTO `Counts` VALUES (3)");
        Assert.Equal(2, Count(db, "Counts"));
    }
}
