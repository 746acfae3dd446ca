/*
 * Sends sign-in, password-reset and registration requests as JSON POSTs through one RestService
 * rooted at api/AuthService/. Each method wraps its arguments in an anonymous object, so the JSON
 * field names are the parameter names. Each call passes null as the fallback, so a non-success
 * status yields null instead of a response object.
 */
using System;
using IxriLia.App.Model.Authentication;

namespace AuthService
{
    public class AuthServiceClient
    {
        readonly Ixdavo.App.Data.Services.RestService _client = new Ixdavo.App.Data.Services.RestService("api/AuthService/");
        public async System.Threading.Tasks.Task<IxriLia.App.Model.Authentication.AuthResult> AuthenticateAsync(string email, string password, string deviceid)
        {
            // The request goes to Host + "api/AuthService/Authenticate". PostAsync does not catch
            // exceptions, so network or JSON errors reach the caller.
            return await _client.PostAsync<AuthResult>("Authenticate", new { email, password, deviceid }, null);
        }
        public async System.Threading.Tasks.Task<AuthServiceForgottenPasswordServiceResponse> ForgottenPasswordAsync(string email)
        {
            return await _client.PostAsync<AuthServiceForgottenPasswordServiceResponse>("ForgottenPassword", new { email }, null);
        }
        public async System.Threading.Tasks.Task<IxriLia.App.Model.Authentication.AuthResult> RegisterAsync(string username, string password, string firstname, string surname, string postcode, string phone, string deviceid, bool registerToDrive)
        {
            return await _client.PostAsync<AuthResult>("Register", new { username,password, firstname, surname, postcode, phone, deviceid, registerToDrive}, null);
        }
    }
    public class AuthServiceForgottenPasswordServiceResponse
    {

        public string Message
        {
            get;
            set;
        }

        public bool Valid
        {
            get;
            set;
        }
    }
}
