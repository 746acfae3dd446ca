/*
 * Carries a named location with coordinates, as passed to the map launcher by ShopDeliveryDetails.
 */
namespace IxriLia.App.Data.Helpers
{
    public class Place
    {
        public string Name { get; set; }
        public decimal Latitude { get; set; }

        public decimal Longitude { get; set; }

        public string Vicinity { get; set; }
    }
}
