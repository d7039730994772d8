/*
 * Keeps a process-wide registry of named connections in a static dictionary with no locking, and
 * offers shortcut queries on the default connection. Drivers add themselves to it while opening.
 */
namespace Database
{
  public class Database
  {
    static Dictionary<string, Connection> StoredConnections = new();

    public static void RegisterConnection( Connection Connection, string Identifier )
    {
      // Dictionary.Add throws on a duplicate identifier, so a second connection cannot replace the
      // first.
      StoredConnections.Add(Identifier, Connection);
    }

    public static bool ConnectionExists(string Identifier)
    {
      return StoredConnections.ContainsKey(Identifier);
    }

    public static Connection Connection( string Identifier )
    {
      if(!StoredConnections.Keys.Contains(Identifier))
        throw new Exception("Database with this identifier does not exists.");
        
      return StoredConnections[Identifier];
    }

    public static Connection Default()
    {
      if(StoredConnections.Keys.Count == 0)
        throw new Exception("There is no default database connection");

      // The default is the first key the dictionary enumerates.
      return StoredConnections[StoredConnections.Keys.First()];
    }

    public static ResultSet Query( string Query )
    {
      return Default().Query(Query);
    }

    public static ResultSet Query(string Query, QueryParams Params)
    {
      return Default().Query(Query, Params);
    }
  }
}
