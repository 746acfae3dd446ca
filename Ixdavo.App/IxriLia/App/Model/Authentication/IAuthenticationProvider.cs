/*
 * Account operations against the auth service: login by email and password, registration with an
 * option to drive, and a forgotten-password request by email.
 */
using System.Threading.Tasks;
using AuthService;

namespace IxriLia.App.Model.Authentication
{
    public interface IAuthenticationProvider 
    {
        Task<AuthResult> TryLogin(string email, string password);

        Task<AuthResult> TryRegister(string username, string password, string firstname, string surname, 
                                     string postcode, string phone, bool registerToDrive);

        Task<AuthServiceForgottenPasswordServiceResponse> ForgottenPassword( string email );
    }
}
