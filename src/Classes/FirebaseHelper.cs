/*
 * Wraps a FirebaseAuthProvider built from Config.FIREBASE_API_KEY and turns its sign-in and
 * account-creation exceptions into status strings such as "EMAIL_NOT_FOUND" or "SUCCESS", which
 * BackendManager compares against. A successful call stores the returned FirebaseAuthLink in Auth,
 * where BackendManager reads the token, its ExpiresIn and the user's LocalId.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms.FirebaseWrapper;
using Xamarin.Forms.FirebaseWrapper.Auth;

namespace obroza.Classes
{
    /// <summary>
    /// This class handles interaction with the Firebase backend.
    /// </summary>
    public class FirebaseHelper
    {
        private readonly FirebaseAuthProvider authProvider = new FirebaseAuthProvider(new FirebaseConfig(Config.FIREBASE_API_KEY));

        /// <summary>
        /// Replaced only on success, so a failed attempt keeps the previous link. Nothing here
        /// clears it, so IsLoggedIn stays true after the first success.
        /// </summary>
        public FirebaseAuthLink Auth { get; private set; }

        public async Task<string> SignInAsync(string email, string password)
        {
            try
            {
                this.Auth = await this.authProvider.SignInWithEmailAndPasswordAsync(email, password);
            }
            catch (FirebaseInvalidEmailException)
            {
                return "EMAIL_NOT_FOUND";
            }
            catch (FirebaseIncorrectPasswordException)
            {
                return "INCORRECT_PASSWORD";
            }
            catch (HttpRequestException)
            {
                // Any HttpRequestException is reported as "REQUEST_TIMED_OUT", whatever its cause.
                return "REQUEST_TIMED_OUT";
            }
            catch (Exception)
            {
                return "SOMETHING_WENT_WRONG";
            }

            return "SUCCESS";
        }
        public async Task<string> CreateNewLoginAsync(string email, string password)
        {
            email = email.ToLower();
            try
            {
                this.Auth = await this.authProvider.CreateUserWithEmailAndPasswordAsync(email, password);
            }
            catch (FirebaseUsedEmailException)
            {
                return "EMAIL_IN_USE";
            }
            catch (FirebaseWeakPasswordException)
            {
                return "WEAK_PASSWORD";
            }
            catch (HttpRequestException)
            {
                return "REQUEST_TIMED_OUT";
            }
            catch (Exception)
            {
                return "SOMETHING_WENT_WRONG";
            }
            return "SUCCESS";
        }

        public async Task<string> ResetPasswordAsync(string email)
        {
            // There is no catch, so a failed reset throws to the caller, and "SUCCESS" only means
            // the call returned.
            await this.authProvider.SendPasswordResetEmailAsync(email);
            return "SUCCESS";
        }

        public bool IsLoggedIn()
        {
            return this.Auth != null;
        }
    }
}
