/*
 * Holds a user's domain, username, label and email, and renders them as one semicolon-separated
 * line.
 */
namespace Seltezo.Pipeline.Authenticator {
    public class AuthenticationInfo {
        public string Domain { get; set; }
        public string Username { get; set; }
        public string UserLabel { get; set; }
        public string Email { get; set; }

        public override string ToString() {
            // Null fields concatenate as empty text, so the line always has four slots.
            return Username + ";" + Domain + ";" + UserLabel + ";" + Email;
        }
    }
}
