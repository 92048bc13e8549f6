/*
 * Carries an operation's outcome: a success flag plus a message text.
 */
namespace sysBaseRequestResult
{
    public class requestResult
    {
        public bool success { get; set; }
        public string message { get; set; }
    }
}
