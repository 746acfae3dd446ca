/*
 * Holds the profile screen's state. Contact name and mobile phone are seeded from app settings and
 * written back on every change. Rating and credit come from the order provider through a call that
 * the constructor starts without awaiting. The numeric Rating drives five star-visibility flags,
 * and CreditDisplay holds a placeholder until the profile loads.
 */
using System;
using System.Threading.Tasks;
using IxriLia.App.Base;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Model.Orders;
using IxriLia.App.Model;
using OrderService;

namespace IxriLia.App.ViewModels.Profile
{
    public class ProfileViewModel : BaseViewModel
    {
        private readonly IAppSettings _appSettings;
        private readonly IOrderProvider _orderProvider;
        private readonly IAppSettings _settings;

        private string _contactName;
        private string _mobilePhone;
        private decimal _rating;
        private bool _showRating;
        private decimal _credit;
        private string _creditDisplay;
        
        /// <summary>
        /// GetProfile is not awaited, so the constructor returns at once and the rating and credit
        /// properties update later. CreditDisplay keeps "----" if the call returns null or throws.
        /// </summary>
        public ProfileViewModel(IAppSettings appSettings, IOrderProvider orderProvider, IAppSettings settings)
        {
            _appSettings = appSettings;
            _orderProvider = orderProvider;
            _settings = settings;

            _contactName = appSettings.ContactName;
            _mobilePhone = appSettings.MobilePhone;

            CreditDisplay = "----";

            GetProfile();
        }

        /// <summary>
        /// Rating, credit and ShowRating are only set on a non-null result. Otherwise ShowRating
        /// stays false.
        /// </summary>
        private async Task GetProfile()
        {
            try
            {
                var result = await _orderProvider.GetProfile(_settings.Token, _settings.Token);

                if (result == null) return;

                Rating = result.Rating;
                Credit = result.Credit;
                CreditDisplay = result.CreditDisplay;
                ShowRating = true;
            }
            catch (Exception)
            {
            }
        }

        public decimal Rating
        {
            get => _rating;
            set => SetProperty(ref _rating, value);
        }

        public bool ShowRating
        {
            get => _showRating;
            set => SetProperty(ref _showRating, value);
        }

        /// <summary>
        /// Star N shows when Rating exceeds N−1. For example, a Rating of 3.5 shows stars one to
        /// four but not five, and a Rating of 0 shows none.
        /// </summary>
        [DependsUpon(nameof(Rating))]
        public bool Show1Star => Rating > 0;

        [DependsUpon(nameof(Rating))]
        public bool Show2Star => Rating > 1;

        [DependsUpon(nameof(Rating))]
        public bool Show3Star => Rating > 2;

        [DependsUpon(nameof(Rating))]
        public bool Show4Star => Rating > 3;

        [DependsUpon(nameof(Rating))]
        public bool Show5Star => Rating > 4;

        public decimal Credit
        {
            get => _credit;
            set => SetProperty(ref _credit, value);
        }

        public string CreditDisplay
        {
            get => _creditDisplay;
            set => SetProperty(ref _creditDisplay, value);
        }
        
        /// <summary>
        /// After SetProperty, the field's value is written to app settings, so edits persist
        /// through IAppSettings.
        /// </summary>
        public string ContactName
        {
            get => _contactName;
            set
            {
                SetProperty(ref _contactName, value);
                _appSettings.ContactName = _contactName;
            }
        }

        /// <summary>
        /// This persists to app settings in the same way as ContactName.
        /// </summary>
        public string MobilePhone
        {
            get => _mobilePhone;
            set
            {
                SetProperty(ref _mobilePhone, value);
                _appSettings.MobilePhone = _mobilePhone;
            }
        }
    }
}
