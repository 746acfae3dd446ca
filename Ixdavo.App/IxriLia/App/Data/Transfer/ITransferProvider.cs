/*
 * Uploads raw image bytes for an order and reports success as a bool.
 */
using System.Threading.Tasks;
using IxriLia.App.Data.Models;

namespace IxriLia.App.Data.Transfer
{
    public interface ITransferProvider
    {

        Task<bool> UploadFile(byte[] bitmapData, string token, long orderId, string localFilename, int uploadType);

    }
}
