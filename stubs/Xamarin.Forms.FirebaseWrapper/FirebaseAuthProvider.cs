// Stand-in for the Xamarin.Forms.FirebaseWrapper package: the e-mail sign-in service. Accounts
// live in memory for the process and are shared by every provider; e-mails compare without case.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms.FirebaseWrapper.Auth
{
    public class FirebaseAuthProvider
    {
        sealed class Account
        {
            public string LocalId;
            public string Password;
        }

        static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The config is ignored in this stub; the package's provider uses its API key to reach the
        /// project.
        /// </summary>
        public FirebaseAuthProvider(FirebaseConfig config)
        {
        }

        public Task<FirebaseAuthLink> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            return Run(() =>
            {
                lock (Accounts)
                {
                    if (Accounts.ContainsKey(email))
                    {
                        throw new FirebaseUsedEmailException();
                    }
                    if (password.Length < 6)
                    {
                        throw new FirebaseWeakPasswordException();
                    }
                    var account = new Account { LocalId = NewId(), Password = password };
                    Accounts.Add(email, account);
                    return Link(account);
                }
            });
        }

        public Task<FirebaseAuthLink> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            return Run(() =>
            {
                var account = Find(email);
                if (account.Password != password)
                {
                    throw new FirebaseIncorrectPasswordException();
                }
                return Link(account);
            });
        }

        /// <summary>
        /// No mail leaves this machine; an unknown e-mail is refused as the service does.
        /// </summary>
        public Task SendPasswordResetEmailAsync(string email)
        {
            return Run(() => Find(email));
        }

        static Account Find(string email)
        {
            lock (Accounts)
            {
                if (!Accounts.TryGetValue(email, out var account))
                {
                    throw new FirebaseInvalidEmailException();
                }
                return account;
            }
        }

        static FirebaseAuthLink Link(Account account)
        {
            // The token is two random GUIDs in hex, not a signed ID token as the service issues;
            // the 3600-second lifetime matches the service's.
            return new FirebaseAuthLink(NewId() + NewId(), 3600, new FirebaseUser(account.LocalId));
        }

        static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        // Failures come back in the task, as from a request to the service.
        static Task<T> Run<T>(Func<T> call)
        {
            try
            {
                return Task.FromResult(call());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }
    }

    public class FirebaseAuthLink
    {
        internal FirebaseAuthLink(string firebaseToken, int expiresIn, FirebaseUser user)
        {
            FirebaseToken = firebaseToken;
            ExpiresIn = expiresIn;
            User = user;
        }

        public string FirebaseToken { get; }

        public int ExpiresIn { get; }

        public FirebaseUser User { get; }
    }

    public class FirebaseUser
    {
        internal FirebaseUser(string localId)
        {
            LocalId = localId;
        }

        public string LocalId { get; }
    }
}
