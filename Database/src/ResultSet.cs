/*
 * Wraps the result of one statement: an open data reader for reads, or the affected row count for
 * writes. Rows are consumed either one at a time with Read and the Get accessors, or through
 * Fetch, FetchAll and Fill, which map columns onto public properties by name, optionally through a
 * Conversion. Every fetch method closes the reader, so a ResultSet can be drained only once. After
 * Fetch, the Get accessors read the copied row instead of the reader.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace Database
{
  public class ResultSet
  {
    /// <summary>
    /// Null for statements run as non-queries.
    /// </summary>
    protected System.Data.IDataReader? Record;
    bool IsSingleRecord;
    /// <summary>
    /// Set by Fetch; once set, every Get accessor reads from it instead of the reader.
    /// </summary>
    Dictionary<string, object>? SingleRecord;
    public int RowCount;
    public int InsertId;
    public int AffectedRows;

    public void SetRecord( System.Data.IDataReader Dataset )
    {
      Record = Dataset;
    }

    public bool Read()
    {
      if(Record == null)
        return false;

      // The reader is closed once it runs out of rows.
      if(Record.Read())
        return true;

      Record.Close();
      return false;
    }

    /// <summary>
    /// Needs a result that has a reader. Copies the next row into SingleRecord; with no row the
    /// dictionary stays empty, and later Get calls return 0 or an empty string.
    /// </summary>
    public ResultSet Fetch()
    {
      SingleRecord = new Dictionary<string, object>();

      if(Record.Read())
      {
        for(int Index = 0; Index < Record.FieldCount; Index++)
        {
          var ColumnName = Record.GetName(Index);
          SingleRecord[ColumnName] = Record[ColumnName];
        }
      }

      Record.Close();

      return this;
    }

    /// <summary>
    /// Returns a fresh default instance when there is no row; the reader is closed either way.
    /// </summary>
    public T? Fetch<T>()
    {
      if(Record.Read())
      {
        T Result = this.Fill<T>();
        Record.Close();
        return Result;
      }

      Record.Close();
      return ( T? )Activator.CreateInstance(typeof(T));
    }

    /// <summary>
    /// Drains and closes the reader; an empty result gives an empty array.
    /// </summary>
    public IDictionary<string, object>[] FetchAll()
    {
      List<IDictionary<string, object>> Results = new();
      while(Record.Read())
      {
        IDictionary<string, object> Result = new Dictionary<string, object>();
        for(int Index = 0; Index < Record.FieldCount; Index++)
        {
            var ColumnName = Record.GetName(Index);
            Result[ColumnName] = Record[ColumnName];
        }
        Results.Add(Result);
      }
      Record.Close();
      return Results.ToArray();
    }

    public List<T> FetchAll<T>()
    {
      return this.FetchAll<T>(new Conversion());
    }

    public List<T> FetchAll<T>(Conversion Conversion)
    {
      List<T> Results = new();

      while(this.Record.Read())
      {
        // Fill reads the row the reader currently sits on, so it must come after a successful
        // Read.
        Results.Add(Fill<T>(Conversion));
      }

      this.Record.Close();
      return Results;
    }

    public T Fill<T>()
    {
      return Fill<T>(new Conversion());
    }

    /// <summary>
    /// T needs a public parameterless constructor.
    /// </summary>
    public T Fill<T>(Conversion Conversion)
    {
      Type ClassType = typeof(T);
      T ClassObject = ( T )Activator.CreateInstance(ClassType);

      foreach(PropertyInfo Property in ClassType.GetProperties())
      {
        // Only int, double, string and object-typed properties are set; bool, long, DateTime and
        // the like keep their default values.
        switch(Type.GetTypeCode(Property.PropertyType))
        {
          case TypeCode.Int32:
            // Conversion maps a property name to a column name, e.g. {"UserId": "user_id"} fills
            // property UserId from column user_id; properties without a mapping use their own
            // name.
            Property.SetValue(ClassObject, this.GetInt(Conversion.ContainsKey(Property.Name) ? Conversion[Property.Name] : Property.Name));
            break;
          case TypeCode.Double:
            Property.SetValue(ClassObject, this.GetDouble(Conversion.ContainsKey(Property.Name) ? Conversion[Property.Name] : Property.Name));
            break;
          case TypeCode.String:
            Property.SetValue(ClassObject, this.GetString(Conversion.ContainsKey(Property.Name) ? Conversion[Property.Name] : Property.Name));
            break;
          // Object also covers nullable value types, lists and classes; the column text is parsed
          // as JSON into the property's type.
          case TypeCode.Object:
            try
            {
              var JsonString = this.GetString(Conversion.ContainsKey(Property.Name) ? Conversion[Property.Name] : Property.Name);
              if(JsonString.Length == 0)
                throw new Exception("No JSON Value Present");
              

              Property.SetValue(
                ClassObject,
                JsonConvert.DeserializeObject(
                  JsonString,
                  Property.PropertyType,
                  new JsonSerializerSettings{
                    Error = delegate(object Sender, Newtonsoft.Json.Serialization.ErrorEventArgs Args)
                    {
                      // Marks each JSON error as handled, so a malformed value yields whatever
                      // could be parsed instead of throwing.
                      Args.ErrorContext.Handled = true;
                    }
                  }
                )
              );
            }
            catch(Exception)
            {
            // An empty column or any failure falls back to a new instance of the property type,
            // which needs a public parameterless constructor.
            Property.SetValue(ClassObject, Activator.CreateInstance(Property.PropertyType));
            }
            break;
        }
      }

      return ClassObject;
    }

    public int GetInt( string Column )
    {
	    // A missing column, DBNull or non-numeric text all give 0, e.g. "12" gives 12 and "abc"
	    // gives 0.
	    try
      {
        if(SingleRecord != null)
          return Convert.ToInt32(SingleRecord[Column]);
        
        return Convert.ToInt32(Record[Column]);
      } 
      catch(Exception)
      {
        return 0;
      }
    }

    public double GetDouble( string Column )
    {
	    try
      {
        // Same fallback as GetInt; text is parsed with the current culture.
        if(SingleRecord != null)
          return Convert.ToDouble(SingleRecord[Column]);
        
        return Convert.ToDouble(Record[Column]);
      }
      catch(Exception)
      {
        return 0;
      }
    }

    public string GetString( string Column )
    {
      try
      {
        // DBNull converts to an empty string, and a missing column also gives an empty string.
        if(SingleRecord != null)
          return Convert.ToString(SingleRecord[Column])!;
        
        return Convert.ToString(Record[Column])!;
      }
      catch(Exception)
      {
        return "";
      }
    }
  }
}
