/*
 * Plain data carrier describing a terminal by port number, description, terminal name, state and
 * info text.
 */
namespace WWTransac
{
    public class TerminalInfoClass
    {
        public int Port;
        public string Description;
        public string Terminal;
        public string State;
        public string Info;
    }
}
