/*
 * Signs users in through FirebaseHelper, keeps their email and password in SecureStorage, and
 * hands the Firebase token to a BackendCommunicator. It turns typed requests for users, sessions,
 * divisions, companies and challenges into relative backend paths and JSON. The communicator's
 * expiry event is wired to RefreshToken, so a request made after the token lapses first signs in
 * again with the stored credentials. Successful sign-in and account creation write the
 * credentials, set the Logged In preference and the user's FirebaseUid, and set a token expiring
 * 600 seconds early. Failures come back as false, null or "SOMETHING_WENT_WRONG", except in
 * several GET helpers, which let a deserialization exception reach the caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.FirebaseWrapper.Auth;
using Newtonsoft.Json;

namespace obroza.Classes
{
    public class BackendManager
    {
        public readonly BackendCommunicator backend;
        private readonly FirebaseHelper firebase;

        public BackendManager()
        {
            this.backend = new BackendCommunicator();
            this.backend.OnTokenExpired += this.Backend_OnTokenExpired;

            this.firebase = new FirebaseHelper();
        }

        private async Task Backend_OnTokenExpired(object sender, EventArgs e)
        {
            await this.RefreshToken();
        }

        /// <summary>
        /// Signs in again with the credentials saved by a successful login, lowercasing the email
        /// as SignInAsync does. It returns false without touching the token when offline, when
        /// either value is missing or empty, or when Firebase reports anything but "SUCCESS".
        /// </summary>
        private async Task<bool> RefreshToken()
        {
            if(!this.ActiveInternetConnection())
            {
                return false;
            }
            try
            {
                var email = await SecureStorage.GetAsync("Email Address");
                var pass = await SecureStorage.GetAsync("Password");
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(pass))
                {
                    return false;
                }
                email = email.ToLower();
                var status = await this.firebase.SignInAsync(email, pass);
                if (status == "SUCCESS")
                {
                    // Subtracting 600 makes the communicator treat the token as expired ten
                    // minutes early; for example, an ExpiresIn of 3600 seconds gives an expiry
                    // 3000 seconds from now.
                    this.backend.SetAuthenticationToken(this.firebase.Auth.FirebaseToken, DateTime.Now.AddSeconds(this.firebase.Auth.ExpiresIn - 600));
                    return true;
                }
                else
                {
                    return false;
                }
                
            }
            catch
            {
                return false;
            }
        }

        public bool ActiveInternetConnection()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// Returns Firebase's status string unchanged unless sign-in succeeded. After a success,
        /// OnLoginSuccess must also succeed, or "SOMETHING_WENT_WRONG" replaces "SUCCESS". When
        /// offline, it returns the same string without contacting Firebase.
        /// </summary>
        public async Task<string> SignInAsync(string email, string password)
        {
            if(!this.ActiveInternetConnection())
            {
                return "SOMETHING_WENT_WRONG";
            }

            email = email.ToLower();
            var response = await this.firebase.SignInAsync(email, password);
            if (response == "SUCCESS")
            {
                var results = await this.OnLoginSuccess(email, password);
                if (!results) 
                {
                    return "SOMETHING_WENT_WRONG";
                }
            }
            
            return response;
        }

        /// <summary>
        /// Credentials and the Logged In flag are written before the steps that can fail later, so
        /// a failing fetch still leaves them saved while this returns false.
        /// </summary>
        private async Task<bool> OnLoginSuccess(string email, string password)
        {
            try
            {
                // Store credentials into secure storage so that app will login to the same acct upon app restarts
                await SecureStorage.SetAsync("Email Address", email);
                await SecureStorage.SetAsync("Password", password);
                Preferences.Set("Logged In", true);

                // Creates an empty User when none is loaded yet, so the FirebaseUid can be stored
                // before user data is fetched.
                if (App.localDataManager.user == null)
                {
                    App.localDataManager.user = new User();
                }
                App.localDataManager.user.FirebaseUid = this.firebase.Auth.User.LocalId;
                // Set backend client token from firebase
                this.backend.SetAuthenticationToken(this.firebase.Auth.FirebaseToken, DateTime.Now.AddSeconds(this.firebase.Auth.ExpiresIn - 600));

                // The result of this fetch decides the outcome of the whole sign-in.
                return await App.localDataManager.FetchUserData(true);
            }
            catch(Exception)
            {
                return false;
            }

            
        }

        /// <summary>
        /// Re-runs the full SignInAsync with the stored credentials, so a true result also means
        /// the credentials were rewritten, the token reset and user data fetched again. Being
        /// offline or having no stored credentials gives false.
        /// </summary>
        public async Task<bool> VerifyLoggedInAsync()
        {
            if(!this.ActiveInternetConnection())
            {
                return false;
            }
            try
            {
                // Get saved credentials for firebase login
                var savedEmail = await SecureStorage.GetAsync("Email Address");
                var savedPassword = await SecureStorage.GetAsync("Password");
                if (string.IsNullOrEmpty(savedEmail) || string.IsNullOrEmpty(savedPassword))
                {
                    return false;
                }

                var status = await this.SignInAsync(savedEmail, savedPassword);
                if (status == "SUCCESS")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Account creation goes to Firebase first. Only on "SUCCESS" are credentials stored, the
        /// token set and the backend user created; any Firebase failure code such as "EMAIL_IN_USE"
        /// is returned as is.
        /// </summary>
        public async Task<string> CreateNewLoginAsync(string email, string password)
        {
            if(!this.ActiveInternetConnection())
            {
                return "SOMETHING_WENT_WRONG";
            }
            try
            {
                email = email.ToLower();
                var response = await this.firebase.CreateNewLoginAsync(email, password);
                if (response == "SUCCESS")
                {
                    // Store credentials into secure storage so that app will login to the same acct upon app restarts
                    await SecureStorage.SetAsync("Email Address", email);
                    await SecureStorage.SetAsync("Password", password);
                    Preferences.Set("Logged In", true);
                    // Unlike OnLoginSuccess, no User is created here, so App.localDataManager.user
                    // must already exist. If it is null, the exception falls to the catch and the
                    // call returns "SOMETHING_WENT_WRONG".
                    App.localDataManager.user.FirebaseUid = this.firebase.Auth.User.LocalId;
                    // Set backend client token from firebase
                    this.backend.SetAuthenticationToken(this.firebase.Auth.FirebaseToken, DateTime.Now.AddSeconds(this.firebase.Auth.ExpiresIn - 600));

                    // The backend user must be created after the Firebase login and backend token are set
                    var resultCreateNew = await this.CreateNewUser(App.localDataManager.user);
                    if (!resultCreateNew)
                    {
                        return "SOMETHING_WENT_WRONG";
                    }
                }
                return response;
            }
            catch
            {
                return "SOMETHING_WENT_WRONG";
            }
        }

        /// <summary>
        /// There is no catch, so an exception from the Firebase reset call reaches the caller;
        /// otherwise the result is always "SUCCESS".
        /// </summary>
        public async Task<string> ResetPasswordAsync(string email)
        {
            if(!this.ActiveInternetConnection())
            {
                return "SOMETHING_WENT_WRONG";
            }
            email = email.ToLower();
            return await this.firebase.ResetPasswordAsync(email);
        }

        /// <summary>
        /// Posts the user and copies the server-assigned UserId back into the same object the
        /// caller passed. When the POST fails its body is null, deserializing null throws, and the
        /// catch returns false.
        /// </summary>
        public async Task<bool> CreateNewUser(User user)
        {
            try
            {
                var createResult = await this.backend.PostJsonAsync(user, "users");
                var createdUser = JsonConvert.DeserializeObject<User>(createResult.Item2);

                user.UserId = createdUser.UserId;

                return createResult.Item1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Once the update succeeds, this returns the result of FetchUserData. The profile picture
        /// upload that follows runs only when the local photo file exists, and its result does not
        /// change the return value.
        /// </summary>
        public async Task<bool> FinalizeNewUser(User user)
        {
            try
            {
                var result = await this.UpdateUser(user);
                if (result)
                {
                    // Reload stored user data to be from server
                    result = await App.localDataManager.FetchUserData(false);
                    // after its updated, send their profile pic if they chose one
                    if (File.Exists(App.localDataManager.ProfilePhotoFilename))
                    {
                        await App.localDataManager.UpdateUserProfilePicture(File.OpenRead(App.localDataManager.ProfilePhotoFilename));
                    }
                }
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<User> GetUser(string firebaseUid)
        {
            // A failed GET yields null, which makes deserialization throw, and that exception
            // reaches the caller instead of becoming a null User.
            var userString = await this.backend.GetString($"users/firebaseUid={firebaseUid}");
            try
            {
                return JsonConvert.DeserializeObject<User>(userString);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<bool> UpdateUser(User user)
        {
            // PUTs to "users" with no id in the path, so the user can be identified only from the
            // serialized body.
            return await this.backend.PutJsonAsync(user, "users");
        }

        public async Task<bool> UpdateUserProfilePicture(Stream profileImage, int uid)
        {
            Console.WriteLine("Updating Profile Picture");
            // The user id goes in the query string; the same path with DELETE removes the picture.
            return await this.backend.PutFileAsync(profileImage, $"users/profile-picture?userId={uid}");
        }

        public async Task<bool> DeleteUserProfilePicture(int uid)
        {
            return await this.backend.DeleteAsync($"users/profile-picture?userId={uid}");
        }

        public async Task<bool> GetUserProfilePicture(string url, string filename)
        {
            return await this.backend.GetFileAsync(url, filename);
        }

        /// <summary>
        /// Uploads recent activity settings change to the backend server for historical tracking
        /// </summary>
        public async Task<bool> RecordActivitySettingsHistory(ActivitySettingsHistory activitySettings)
        {
            // Copies the settings into a new object so the caller's instance keeps its Kind.
            // SpecifyKind only relabels the value as UTC without converting it, so a local time of
            // 09:00 is sent as 09:00 UTC.
            var convertedSettings = new ActivitySettingsHistory
            {
                UserId = activitySettings.UserId,
                DateAndTime = DateTime.SpecifyKind(activitySettings.DateAndTime, DateTimeKind.Utc),
                ActiveDays = activitySettings.ActiveDays,
                DailyGoal = activitySettings.DailyGoal
            };
            return await this.backend.PutJsonAsync(convertedSettings, "activitySettingsHistory");
        }

        // CompanyDivisions
        /// <summary>
        /// Gets the company division tied to the queried division code
        /// </summary>
        public async Task<CompanyDivision> GetDivision(string divisionCode)
        {
            // This string overload returns null on any failure, while the int overload below and
            // GetCompany let the deserialization error reach the caller.
            try
            {
                var getResult = await this.backend.GetString($"divisions/divisionCode={divisionCode}");
                return JsonConvert.DeserializeObject<CompanyDivision>(getResult);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<CompanyDivision> GetDivision(int divisionId)
        {
            var divisionString = await this.backend.GetString($"divisions/divisionId={divisionId}");
            return JsonConvert.DeserializeObject<CompanyDivision>(divisionString);
        }

        public async Task<Company> GetCompany(int companyId)
        {
            var companyString = await this.backend.GetString($"companies/companyId={companyId}");
            return JsonConvert.DeserializeObject<Company>(companyString);
        }

        public async Task<System.Collections.Generic.List<Session>> GetSessions(int userId)
        {
            var sessionsString = await this.backend.GetString($"sessions/userId={userId}");
            // Turns a failed GET into an explicit exception instead of deserializing null.
            if (sessionsString == null)
            {
                throw new Exception("null returned from GetSessions!");
            }
            return JsonConvert.DeserializeObject<System.Collections.Generic.List<Session>>(sessionsString);
        }

        public async Task<Session> GetLastSession(int userId)
        {
            try
            {
                var sessionString = await this.backend.GetString($"sessions/lastsession={userId}");
                return JsonConvert.DeserializeObject<Session>(sessionString);
            }
            catch
            {
                return null;
            }
        }

        public async Task<(bool success, Session returnedSession)> PostNewSession(Session session)
        {
            try
            {
                // Uses the same UTC relabeling as RecordActivitySettingsHistory, and only
                // SessionId, UserId, DateAndTime and SessionTypeId are sent. It returns the
                // server's session, or (false, null) when the POST fails and its null body makes
                // deserialization throw.
                var convertedSession = new Session
                {
                    SessionId = session.SessionId,
                    UserId = session.UserId,
                    DateAndTime = DateTime.SpecifyKind(session.DateAndTime, DateTimeKind.Utc),
                    SessionTypeId = session.SessionTypeId
                };
                var postResult = await this.backend.PostJsonAsync(convertedSession, "sessions");
                var returnedSession = JsonConvert.DeserializeObject<Session>(postResult.Item2);
                return (postResult.Item1, returnedSession);
            }
            catch
            {
                return (false, null);
            }
        }

        public async Task<System.Collections.Generic.List<SessionType>> GetSessionTypes()
        {
            var typeString = await this.backend.GetString("sessionTypes");
            // Like GetActivitySettingsHistory and GetChallengeData, this has no catch, so a failed
            // GET surfaces as a deserialization exception.
            return JsonConvert.DeserializeObject<System.Collections.Generic.List<SessionType>>(typeString);
        }

        public async Task<System.Collections.Generic.List<ActivitySettingsHistory>> GetActivitySettingsHistory(int userId)
        {
            var historyString = await this.backend.GetString($"activitySettingsHistory/userId={userId}");
            return JsonConvert.DeserializeObject<System.Collections.Generic.List<ActivitySettingsHistory>>(historyString);
        }

        public async Task<System.Collections.Generic.List<ChallengeViewModel>> GetChallengeData(int userId)
        {
            // clientDateTime is local wall-clock time relabeled as UTC; for example, at 09:00
            // local in a UTC+9 zone it gives the Unix seconds of 09:00 UTC, not of 00:00 UTC. It
            // is appended after a path segment that already holds userId, as in
            // "challengeViews/userId=5?clientDateTime=...".
            var dataString = await this.backend.GetString($"challengeViews/userId={userId}" +
                $"?clientDateTime={new DateTimeOffset(DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc)).ToUnixTimeSeconds()}");
            return JsonConvert.DeserializeObject<System.Collections.Generic.List<ChallengeViewModel>>(dataString);
        }

        public async Task<bool> JoinIndividualChallenge(int challengeId)
        {
            // The request body is the current local time relabeled as UTC, which Newtonsoft writes
            // as an ISO string ending in Z. The path carries the challenge id and the current
            // user's UserId, so App.localDataManager.user must be loaded.
            var result = await this.backend.PostJsonAsync(
                DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc),
                $"participants/users/challengeId={challengeId}&" +
                $"userId={App.localDataManager.user.UserId}"
            );
            return result.Item1;
        }

        public async Task<bool> LeaveChallenge(int challengeId)
        {
            // Uses the same path as JoinIndividualChallenge but with DELETE, and it carries no
            // teamId.
            return await this.backend.DeleteAsync(
                $"participants/users/challengeId={challengeId}&" +
                $"userId={App.localDataManager.user.UserId}"
            );
        }

        public async Task<bool> JoinTeamChallenge(int challengeId, int teamId)
        {
            // Sends the same body as JoinIndividualChallenge, with teamId added between
            // challengeId and userId in the path.
            var result = await this.backend.PostJsonAsync(
                DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc),
                $"participants/users/challengeId={challengeId}&" +
                $"teamId={teamId}&" +
                $"userId={App.localDataManager.user.UserId}"
            );
            return result.Item1;
        }
    }
}
