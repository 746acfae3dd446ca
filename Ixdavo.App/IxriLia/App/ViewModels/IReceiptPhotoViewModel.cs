/*
 * Receipt photo workflow for an order: take a photo with FromCamera, load from ImagePath, clear
 * it, and upload it asynchronously.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxriLia.App.ViewModels
{
    public interface IReceiptPhotoViewModel
    {
        long OrderId { get; set; }
        string ImagePath { get; set; }
        bool ShowReceiptWarning { get; }
        ICommand FromCamera { get; }
        void SetPhotoFromImagePath();
        void ClearPhoto();
        Task UploadPhoto();
    }
}
