/*
 * Wraps the AuthService client for login, registration and password reset, and turns every outcome
 * into a result object rather than an exception. TryLogin and TryRegister add the device OS name
 * and delegate to the private Login and Register methods. Those call the service and map a null,
 * invalid or valid response onto an AuthResult. Each layer has its own catch, so failures come
 * back as Valid false with an Error text.
 */
using System;
using System.Threading.Tasks;
using AuthService;
using IxriLia.App.Interfaces;
using Xamarin.Forms;

namespace IxriLia.App.Model.Authentication
{
    public class AuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// One service client is created per provider and reused for every call.
        /// </summary>
        private readonly AuthService.AuthServiceClient _authServiceClient;

        public AuthenticationProvider()
        {
            _authServiceClient = new AuthServiceClient();
        }

        public string DeviceInfo
        {
            // The platform enum's name is what gets sent as the device id in Login and Register.
            get { return Device.OS.ToString(); }
        }

        public async Task<AuthResult> TryLogin(string email, string password)
        {
            try
            {
                // Checked before contacting the service; a whitespace-only value is not empty and
                // still passes.
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                {
                    return new AuthResult { Valid = false, Error = "Please enter your email and password." };
                }

                // Login catches its own exceptions, so the catch below is reached only by
                // exceptions that escape it.
                return await Login(email, password, DeviceInfo);
            }
            catch (Exception exception)
            {
                // The exception's message is appended to the user-facing error text.
                return new AuthResult { Valid = false, Error = "There was a connection problem. Please ensure you have internet access. (" + exception.Message + ")" };
            }
        }

        private async Task<AuthResult> Login(string username, string password, string deviceid)
        {
            try
            {
                var authResponse = await _authServiceClient.AuthenticateAsync(username, password, deviceid);
                // Three cases: a null response gives Unknown, an invalid response gives a fixed
                // credentials message and drops any server text, and a valid one returns its
                // Token.
                return (authResponse == null)
                    ? AuthResult.GetError("Unknown")
                    : (!authResponse.Valid
                        ? AuthResult.GetError("Incorrect email or password.")
                        : new AuthResult {Valid = true, Token = authResponse.Token});
            }
            catch (Exception)
            {
                return AuthResult.GetError("Sorry, there was a problem.  Do you have a data connection?");
            }
        }

        public async Task<AuthServiceForgottenPasswordServiceResponse> ForgottenPassword(string email)
        {
            try
            {
                var forgottenPasswordResult = await _authServiceClient.ForgottenPasswordAsync(email);
                return forgottenPasswordResult != null
                    ? forgottenPasswordResult
                    : new AuthServiceForgottenPasswordServiceResponse { Message = "Error", Valid = false };
            }
            catch (Exception)
            {
                return new AuthServiceForgottenPasswordServiceResponse { Message = "Sorry, there was a problem.  Do you have a data connection?", Valid = false };
            }
        }

        public async Task<AuthResult> TryRegister(string username, string password, string firstname, string surname, string postcode, string phone, bool registerToDrive)
        {
            try
            {
                // Unlike TryLogin, no empty-field check is done before calling the service.
                return await Register(username, password, firstname, surname, postcode, phone, DeviceInfo, registerToDrive);
            }
            catch (Exception exception)
            {
                return new AuthResult { Valid = false, Error = "There was a connection problem. Please ensure you have internet access. (" + exception.Message + ")" };
            }
        }

        private async Task<AuthResult> Register(string username, string password, string firstname, string surname, string postcode, string phone, string deviceid, bool registerToDrive)
        {
            try
            {
                var authResponse = await _authServiceClient.RegisterAsync(username, password, firstname, surname, postcode, phone, deviceid, registerToDrive);
                // Unlike Login, an invalid response passes the server's own Message through as the
                // error.
                return (authResponse == null)
                    ? AuthResult.GetError("Unknown")
                    : (!authResponse.Valid
                        ? AuthResult.GetError(authResponse.Message)
                        : new AuthResult { Valid = true, Token = authResponse.Token });
            }
            catch (Exception)
            {
                return AuthResult.GetError("Sorry, there was a problem.  Do you have a data connection?");
            }
        }
    }

    /// <summary>
    /// The result of a login or registration: Valid with Token on success, or Valid false with
    /// Error.
    /// </summary>
    public class AuthResult
    {
        public bool Valid { get; set; }
        public string Error { get; set; }
        public string Token { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Only Error and Valid are set; Token and Message stay null.
        /// </summary>
        public static AuthResult GetError(string error)
        {
            return new AuthResult { Error = error, Valid = false };
        }
    }
}
