using Ixdavo.App.Data.MockServices;

namespace TransferService
{
    public class TransferServiceClient
    {
        private readonly RestService _client =
            new RestService("api/TransferService/");
    }
}
