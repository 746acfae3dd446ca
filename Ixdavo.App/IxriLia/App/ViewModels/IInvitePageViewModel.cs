/*
 * Fields a delivery invite page binds to: order, pay, timing, notes and map data.
 */
namespace IxriLia.App.ViewModels
{
    public interface IInvitePageViewModel
    {
        long OrderId { get; set; }
        string Distance { get; set; }
        string Label { get; set; }
        string DeliverBy { get; set; }
        string Direction { get; set; }
        string Pay { get; set; }        
        string Notes { get; set; }
        /// <summary>
        /// Latitude and Longitude form one point, and a separate pair holds the shop position.
        /// </summary>
        double Latitude { get; set; }
        double Longitude { get; set; }
        bool NotesVisible { get; }
        bool MapIsVisible { get; set; }
        double ShopLatitude { get; set; }
        double ShopLongitude { get; set; }
        
    }
}
