/*
 * Carries one location report: token, coordinates, optional accuracy and heading, seconds left and
 * battery percent, under lowercase property names.
 */
namespace IxriLia.App.Data.Models
{
    public class SendLocation
    {
        public string token { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public double? accuracy { get; set; }
        public double? heading { get; set; }
        public int secondsLeft { get; set; }
        public int batterypercent { get; set; }
    }
}
