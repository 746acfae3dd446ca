/*
 * Models a shop product as a SQLite row and bindable item whose Quantity drives its button
 * visibility, colours and price text. The add and minus commands change Quantity and post cart
 * messages through MessagingHelper.
 */
using System;
using SQLite;
using System.Windows.Input;
using IxriLia.App.Base;
using IxriLia.App.Helpers;
using Xamarin.Forms;

namespace IxriLia.App.Data.Models
{
    public class Product : BaseViewModel
    {
        private int _quantity;

        [PrimaryKey]
        public long ProductId { get; set; }

        public string ProductName { get; set; }

        public string Description { get; set; }

        public decimal Price { get; set; }

        public string PriceFormat { get; set; }

        public string Image { get; set; }

        [DependsUpon(nameof(Quantity))]
        public bool MinusButtonIsNotVisible => Quantity <= 0;

        [DependsUpon(nameof(Quantity))]
        public bool MinusButtonIsVisible => Quantity > 0;

        /// <summary>
        /// Zero or less gives black text on white; a positive quantity gives white text on orange.
        /// </summary>
        [DependsUpon(nameof(Quantity))]
        public string TextColor => Quantity <= 0 ? "#000000" : "#FFFFFF";

        [DependsUpon(nameof(Quantity))]
        public string BackgroundColor => Quantity <= 0 ? "#FFFFFF" : "#FF7F00";

        public int Quantity
        {
            get { return _quantity; }
            set { SetProperty(ref _quantity, value); }
        }

        [DependsUpon(nameof(Quantity))]
        [DependsUpon(nameof(PriceFormat))]
        public string PriceDisplay
        {
            get
            {
                // With Quantity 2 and PriceFormat "£1.20" this shows "2 x £1.20"; at zero only the
                // price format is shown.
                return Quantity != 0 ? $"{Quantity} x {PriceFormat}" : PriceFormat;
            }
        }

        [DependsUpon(nameof(Quantity))]
        public bool HasQuantity => Quantity > 0;

        public ICommand AddCommand => new Command(() =>
        {
            Quantity += 1;
            MessagingHelper.Send(this, MessagingHelper.Message.AddToCart, "");
        });

        public ICommand MinusCommand => new Command(() =>
        {
            // Clamped at zero, and RemoveFromCart is sent even when Quantity was already 0.
            Quantity = Math.Max(0, Quantity - 1);
            MessagingHelper.Send(this, MessagingHelper.Message.RemoveFromCart, "");
        });

        public Product Clone()
        {
            // Shallow copy: value fields are copied, while referenced objects are shared with the
            // original.
            return (Product)MemberwiseClone();
        }
    }
}
