/*
 * Holds a mutable static notifications flag that is on by default. Also holds constant string keys
 * for login state, password, email and language.
 */
namespace obroza.Classes
{
    class Prefs
    {
        public static bool Notifications = true;
        public const string LoggedIn = "Logged In";
        public const string Password = "Password";
        public const string EmailAddress = "Email Address";
        public const string LanguageCode = "Language Code";
    }
}
