/*
 * Holds one RestService for api/TransferService/ and defines no request methods.
 */
using Ixdavo.App.Data.Services;

namespace TransferService
{
    public class TransferServiceClient
    {
        private readonly RestService _client =
            new RestService("api/TransferService/");
    }
}
