/*
 * Sends GET, POST, PUT and DELETE requests through one shared HttpClient to paths under
 * Config.BACKEND_API_URL, with a bearer token in the client's default headers. Before each
 * request, CheckToken compares the stored expiry with the clock. If the expiry has passed, it
 * awaits the OnTokenExpired handlers, which BackendManager uses to sign in again and call
 * SetAuthenticationToken. Each request method turns a non-success status or any exception in its
 * try block into a plain failure value (false, null, or (false, null)), so callers see neither the
 * status code nor the error body.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace obroza.Classes
{
    /// <summary>
    /// This class provides all low-level (i.e. raw GET, POST etc.) HTTPS request methods for interacting with the backend.
    /// </summary>
    public class BackendCommunicator
    {
        public readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Starts at construction time, so the token counts as expired until SetAuthenticationToken
        /// is first called, and the first request of any kind fires OnTokenExpired.
        /// </summary>
        private DateTime tokenExpiry = DateTime.Now;

        public void SetAuthenticationToken(string token, DateTime tokenExpiry)
        {
            // Setting the default header means every later request on this client, from any method
            // here, sends this token until it is replaced.
            this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            this.tokenExpiry = tokenExpiry;
        }

        /// <summary>
        /// Compares local clock times. Callers pass an expiry already moved earlier than the real
        /// one (BackendManager subtracts 600 seconds), so a refresh happens before the server would
        /// reject the token.
        /// </summary>
        private bool TokenExpired => DateTime.Now >= this.tokenExpiry;

        /// <summary>
        /// Checks if the API call token will expire within the next 10 minutes and appropriately handles refreshing it.
        /// Hooks in to BackendManager's RefreshToken method.
        /// </summary>
        private async Task CheckToken()
        {
            if(this.TokenExpired)
            {
                // The handler's outcome is not checked: if the refresh fails, the request still
                // goes out with whatever Authorization header is already set.
                await this.OnTokenExpired?.Invoke(this, new EventArgs());
            }
        }


        public event AsyncEventHandler OnTokenExpired;

        /// <summary>
        /// Helper method to simplify most POST requests.
        /// </summary>
        public async Task<(bool, string)> PostJsonAsync(object jsonObject, string url)
        {
            return await this.PostStringAsync(JsonConvert.SerializeObject(jsonObject), url);
        }

        public async Task<(bool, string)> PostStringAsync(string data, string url)
        {
            var response = "";
            // On success this returns (true, body). On a non-success status, the body is read only
            // to build an exception that the catch below discards, so every failure comes back as
            // (false, null).
            try
            {
                await this.CheckToken();
                using (var content = new StringContent(data, System.Text.Encoding.UTF8, "application/json"))
                {
                    // url is appended directly to the base URL, so it must be relative with no
                    // leading slash; for example, "users" gives ".../api/users".
                    var result = await this.httpClient.PostAsync(Config.BACKEND_API_URL + url, content);
                    if(result.IsSuccessStatusCode)
                    {
                        response = await result.Content.ReadAsStringAsync();
                        return (true, response);
                    }
                    else
                    {
                        response = await result.Content.ReadAsStringAsync();
                        throw new Exception($"Failed to POST data: ({result.StatusCode}): {response}");
                    }
                }
            }
            catch(Exception)
            {
                return (false, null);
            }
        }

        public async Task<bool> PutJsonAsync(object jsonObject, string url)
        {
            return await this.PutStringAsync(JsonConvert.SerializeObject(jsonObject), url);
        }

        public async Task<bool> PutStringAsync(string data, string url)
        {
            try
            {
                await this.CheckToken();
                using (var content = new StringContent(data, System.Text.Encoding.UTF8, "application/json"))
                {
                    var result = await this.httpClient.PutAsync(Config.BACKEND_API_URL + url, content);
                    if (result.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    var response = await result.Content.ReadAsStringAsync();
                    throw new Exception($"Failed to POST data: ({result.StatusCode}): {response}");
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> DeleteAsync(string url)
        {
            try
            {
                await this.CheckToken();
                var result = await this.httpClient.DeleteAsync(Config.BACKEND_API_URL + url);
                if (result.IsSuccessStatusCode)
                {
                    return true;
                }
                var response = await result.Content.ReadAsStringAsync();
                throw new Exception($"Failed to DELETE data: ({result.StatusCode}): {response}");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the response body on success and null on any failure, so callers that
        /// deserialize the result must expect null.
        /// </summary>
        public async Task<string> GetString(string url)
        {
            try
            {
                await this.CheckToken();
                var result = await this.httpClient.GetAsync(Config.BACKEND_API_URL + url);
                if (result.IsSuccessStatusCode)
                {
                    return await result.Content.ReadAsStringAsync();
                }
                else
                {
                    throw new Exception($"Failed to GET data from {url}: ({result.StatusCode})");
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<bool> PutFileAsync(Stream fileData, string url)
        {
            try
            { 
                await this.CheckToken();
                // The multipart boundary is built from the current local time in invariant-culture
                // format, so it changes from call to call.
                using (var content = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)))
                {
                    // The stream goes under the form field "profile-picture" with the fixed file
                    // name "upload.jpg". Disposing the multipart content at the end of the using
                    // also disposes this StreamContent and, with it, the caller's stream.
                    content.Add(new StreamContent(fileData), "profile-picture", "upload.jpg");

                    using (var result = await this.httpClient.PutAsync(Config.BACKEND_API_URL + url, content))
                    {
                        if (result.IsSuccessStatusCode)
                        {
                            return true;
                        }
                        else
                        {
                            string response = await result.Content.ReadAsStringAsync();
                            throw new Exception($"Failed to PUT file data: ({result.StatusCode}): {response}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other request methods, this one writes the failure message to the
                // console before returning false.
                Console.WriteLine("Error Putting: " + ex.Message);
                return false;
            }
        }

        public async Task<bool> GetFileAsync(string url, string filename)
        {
            try
            {
                await this.CheckToken();
                var result = await this.httpClient.GetAsync(Config.BACKEND_API_URL + url);
                if (result.IsSuccessStatusCode)
                {
                    // FileMode.Create overwrites any existing file at filename. The file is opened
                    // only once the status is a success, so a failed download leaves an earlier
                    // file untouched.
                    using (FileStream fs = new FileStream(filename, FileMode.Create))
                    {
                        await result.Content.CopyToAsync(fs);
                    }
                    return true;
                }
                else
                {
                    throw new Exception($"Failed to GET data from {url}: ({result.StatusCode})");
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
