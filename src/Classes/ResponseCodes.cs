/*
 * String constants for result codes: success, generic failure, wrong password, unknown email,
 * email in use, timeout and weak password. Matching against them is exact and case-sensitive.
 */
namespace obroza.Classes
{
    class ResponseCodes
    {
        public const string Success = "SUCCESS";
        public const string SomethingWentWrong = "SOMETHING_WENT_WRONG";
        public const string IncorrectPassword = "INCORRECT_PASSWORD";
        public const string EmailNotFound = "EMAIL_NOT_FOUND";
        public const string EmailInUse = "EMAIL_IN_USE";
        public const string TimedOut = "REQUEST_TIMED_OUT";
        public const string WeakPassword = "WEAK_PASSWORD";
    }
}
