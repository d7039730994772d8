/*
 * Value type for one column: CreateTable writes SQL from it, and GetTableStructure rebuilds it
 * from the stored SQL.
 */
namespace Database
{
  public struct TableStructureColumn
  {
    public string DataType;
    public string ColumnName;
	public double? Length;
	public bool PrimaryKey;
	public bool AutoIncrement;
	public bool Index;
	public bool Unique;
	public string Default;
	public bool Deleted;
  }
}
