/*
 * Plain data carrier pairing a numeric status code with its status text and a description.
 */
namespace WWTransac
{
    public class StatusReponseClass
    {
        public int StatusCode;
        public string Status;
        public string Description;
    }
}
