/*
 * Maps a property name to the column name that ResultSet.Fill reads it from.
 */
namespace Database
{
  public class Conversion
    : Dictionary<string, string>
  {
    
  }
}
