/*
 * Exception that carries an API message plus a separate, read-only error code.
 */
namespace Platform;

public class PlatformException : Exception
{
    public string Code { get; }

    public PlatformException(string APIMessage, string APICode) : base(APIMessage)
    {
        Code = APICode;
    }
}
