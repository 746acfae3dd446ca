/*
 * Holds a driver's assigned deliveries together with location-accuracy values as a bindable model.
 * Each property with a backing field passes its setter through the inherited SetProperty. The
 * OneToMany attribute lets SQLite-Net Extensions handle the child DeliveryDetails rows together
 * with this object on reads, inserts and deletes. The accuracy values mirror the string-backed
 * settings of the same names in AppSettings.
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;
using IxriLia.App.Base;
using DriverService;

namespace IxriLia.App.Data.Models
{
    /// <summary>
    /// The accuracy fields share their names with AppSettings properties in
    /// IxriLia.App.Model.Helpers.
    /// </summary>
    public class AllDeliveryDetails : BaseViewModel
    {
        public AllDeliveryDetails()
        {
            // The list is created here, so AssignedDeliveries is not null right after construction
            // and callers can add to it without a null check first.
            AssignedDeliveries = new List<DeliveryDetails>();
        }
        
        private List<DeliveryDetails> _assignedDeliveries;
        /// <summary>
        /// The combined flags make reading this object also load its deliveries, inserting it also
        /// insert them, and deleting it also delete them.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<DeliveryDetails> AssignedDeliveries
        {
            get { return _assignedDeliveries; }
            set { SetProperty(ref _assignedDeliveries, value); }
        }

        /// <summary>
        /// Each platform gets its own accuracy value; the one used for the running platform is
        /// picked elsewhere.
        /// </summary>
        private decimal _androidAccuracy;
        public decimal AndroidAccuracy
        {
            get { return _androidAccuracy; }
            set { SetProperty(ref _androidAccuracy, value); }
        }

        private decimal _iosAccuracy;
        public decimal IosAccuracy
        {
            get { return _iosAccuracy; }
            set { SetProperty(ref _iosAccuracy, value); }
        }

        private decimal _windowsPhoneAccuracy;
        public decimal WindowsPhoneAccuracy
        {
            get { return _windowsPhoneAccuracy; }
            set { SetProperty(ref _windowsPhoneAccuracy, value); }
        }

        private int _minimumBatteryLevelForThisAccuracy;
        public int MinimumBatteryLevelForThisAccuracy
        {
            get { return _minimumBatteryLevelForThisAccuracy; }
            set { SetProperty(ref _minimumBatteryLevelForThisAccuracy, value); }
        }

        private decimal _accuracyOnCharge;
        public decimal AccuracyOnCharge
        {
            get { return _accuracyOnCharge; }
            set { SetProperty(ref _accuracyOnCharge, value); }
        }

        /// <summary>
        /// Unlike the other properties this is a plain auto-property, so assigning it does not go
        /// through SetProperty.
        /// </summary>
        public AppSettings AppSettings { get; set; }

        private string _registerChannels;
        public string RegisterChannels { get { return _registerChannels; } set { SetProperty(ref _registerChannels, value); } }
    }
}
