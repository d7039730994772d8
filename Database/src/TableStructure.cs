/*
 * A table layout keyed by column name, compared field by field to decide whether
 * CreateOrUpdateTable must rebuild a table.
 */
namespace Database
{
  public class TableStructure
    : Dictionary<string, TableStructureColumn>
  {
	  /// <summary>
	  /// Equal only with the same set of keys and, for each column, the same fields; Length is not
	  /// compared, so a change to Length alone triggers no rebuild. It overloads Equals rather than
	  /// overriding it.
	  /// </summary>
	  public bool Equals(
		TableStructure Structure
	  )
	  {
		  if(this.Count != Structure.Count)
		  {
			  return false;
		  }

		  foreach(var Key in this.Keys)
		  {
			  if
			  (
				  !Structure.ContainsKey(Key)
				  || this[Key].ColumnName != Structure[Key].ColumnName
				  || this[Key].DataType != Structure[Key].DataType
				  || this[Key].PrimaryKey != Structure[Key].PrimaryKey
				  || this[Key].AutoIncrement != Structure[Key].AutoIncrement
				  || this[Key].Index != Structure[Key].Index
				  || this[Key].Unique != Structure[Key].Unique
				  || this[Key].Default != Structure[Key].Default
				  || this[Key].Deleted != Structure[Key].Deleted
			  )
			  {
				  return false;
			  }
		  }

		  return true;
	  }
  }
}
