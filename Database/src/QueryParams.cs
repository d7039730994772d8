/*
 * Ordered placeholder values for Query; entry N binds to the (N+1)-th question mark.
 */
namespace Database
{
  public class QueryParams
  : List<object>
  {
    public QueryParams() { }

    public QueryParams( object[] Params )
    {
      foreach(object Param in Params)
      {
        this.Add(Param);
      }
    }
  }
}
