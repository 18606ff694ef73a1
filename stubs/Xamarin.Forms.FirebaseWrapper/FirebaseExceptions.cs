// Stand-in for the Xamarin.Forms.FirebaseWrapper package: the sign-in service's refusals that
// the app catches.
using System;

namespace Xamarin.Forms.FirebaseWrapper.Auth
{
    public class FirebaseUsedEmailException : Exception
    {
        public FirebaseUsedEmailException() : base("EMAIL_EXISTS")
        {
        }
    }

    public class FirebaseWeakPasswordException : Exception
    {
        public FirebaseWeakPasswordException() : base("WEAK_PASSWORD")
        {
        }
    }

    public class FirebaseInvalidEmailException : Exception
    {
        public FirebaseInvalidEmailException() : base("EMAIL_NOT_FOUND")
        {
        }
    }

    public class FirebaseIncorrectPasswordException : Exception
    {
        public FirebaseIncorrectPasswordException() : base("INVALID_PASSWORD")
        {
        }
    }
}
