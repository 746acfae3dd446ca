/*
 * Uploads image bytes as multipart form data to the server's TransferService UploadImage endpoint,
 * passing the token, order id, local filename and upload type in the query string. It returns true
 * only when the status code is successful and the response body deserializes to a JSON true. Any
 * exception, such as a network failure or a body that is not a boolean, yields false.
 */
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Ixdavo.App.Data.Services;
using Newtonsoft.Json;
using System.Net.Http;
using IxriLia.App.Interfaces;
using HttpUtility = System.Web.HttpUtility;

namespace IxriLia.App.Data.Transfer
{
    public class TransferProvider : ITransferProvider
    {
        public async Task<bool> UploadFile(byte[] bitmapData, string token, long orderId, string localFilename, int uploadType)
        {
            try
            {
                var bytesContent = new ByteArrayContent(bitmapData);
                bytesContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
                // The form part is always named receipt with file name receipt.jpg, whatever
                // localFilename holds.
                bytesContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "receipt", FileName = "receipt.jpg" };

                var multipartContent = new MultipartFormDataContent("---8d0f01e6b3b5dafaaadaad")
                    {
                        { bytesContent }
                    };

                using var httpClient = new HttpClient();

                // The token and filename are URL-encoded because they are free text; orderId and
                // uploadType are numbers and go in as they are.
                var url = string.Format("{0}api/TransferService/UploadImage?token={1}&orderId={2}&localFilename={3}&uploadType={4}", RestService.Host, HttpUtility.UrlEncode(token), orderId, HttpUtility.UrlEncode(localFilename), uploadType);
                using var uploadResult = await httpClient.PostAsync(url, multipartContent);
                return (uploadResult.IsSuccessStatusCode && JsonConvert.DeserializeObject<bool>(await uploadResult.Content.ReadAsStringAsync()));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
