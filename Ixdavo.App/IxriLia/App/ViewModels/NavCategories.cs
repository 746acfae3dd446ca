/*
 * Groups one category's buttons in a list that also carries the category's ID and name. It derives
 * an icon file name, a colour and a first letter from the name. Its command sends a ChangePage
 * message with the group as sender.
 */
using System.Collections.Generic;
using System.Windows.Input;
using IxriLia.App.Helpers;
using Xamarin.Forms;

namespace IxriLia.App.ViewModels
{
    public class NavCategories : List<CategoryNavButton>
    {
        public NavCategories(List<CategoryNavButton> collection , int categoryId , string categoryName) : base(collection)
        {
            CategoryName = categoryName;
            CategoryID = categoryId;
        }

        public int CategoryID { get; set; }
        public string CategoryName { get; set; }

        /// <summary>
        /// "Health and Beauty" gives "healthandbeauty_icon_white.png". Unlike CategoryNavButton, a
        /// null CategoryName throws here and in CategoryFirstLetter.
        /// </summary>
        public string CategoryImage => CategoryName.ToLower().Replace(" ", "") + "_icon_white.png";

        public string BackgroundColor =>  CategoryName switch{
            "Vegetables" => "b0d143",
            "Fruit" => "f58a29",
            "Bakery" => "c46b28",
            "Dairy" => "ede147",
            "Meat" => "ee4445",
            "Pantry" => "edb953",
            "Drinks" => "986698",
            "Pet" => "0b8040",
            "Misc" => "cccbcb",
            "Frozen" => "00aeef",
            "Sweets and Snacks" => "eba9cb",
            "Prepared" => "00a79d",
            "Household" => "0075ff",
            "Health and Beauty" => "ff52a1",
            "Tobacco" => "b74239",
            _=> "222222"
         };


        /// <summary>
        /// An empty name gives an empty string rather than reaching Substring.
        /// </summary>
        public string CategoryFirstLetter => CategoryName.Length >= 1 ? CategoryName.Substring(0, 1) : "";

        public ICommand CategoryCommand => new Command(() =>
        {

            MessagingHelper.Send(this, MessagingHelper.Message.ChangePage, "");
        });
    }
}
