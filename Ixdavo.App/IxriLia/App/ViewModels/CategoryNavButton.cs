/*
 * Turns a navigation tree node into a bindable button view model by copying its fields and
 * converting its children recursively. It also derives display values from Text: a hex colour and
 * an image name. Its command broadcasts a ChangePage message with the button as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using IxriLia.App.Helpers;
using Xamarin.Forms;

namespace IxriLia.App.ViewModels
{
    public class CategoryNavButton: Base.BaseViewModel
    {
        string _categoryText;

        public CategoryNavButton(OrderNavModelOrderNavButton c)
        {
            CategoryID = c.CategoryID;
            SubcategoryID = c.SubcategoryID;
            // Recurses through the whole tree, so a node with two childless children yields three
            // buttons. A null SubNavButtons list makes Select throw ArgumentNullException. Class
            // is not copied and stays null.
            SubNavButtons = c.SubNavButtons.Select(sc => new CategoryNavButton(sc)).ToList();
            Link = c.Link;
            Sort = c.Sort;
            Text = c.Text;
            

        }
        public CategoryNavButton()
        {
            
        }

        /// <summary>
        /// A new Command is built on every read of this property.
        /// </summary>
        public ICommand CategoryCommand => new Command(() =>
        {
            MessagingHelper.Send(this, MessagingHelper.Message.ChangePage, "");    
        });

        public string CategoryText
        {
            get { return _categoryText; }
            set { SetProperty(ref _categoryText, value); }
        }
        
        public int CategoryID { get; set; }
        public int? SubcategoryID { get; set; }
        public string Text { get; set; }
        public string Link { get; set; }
        public string Class { get; set; }
        public int Sort { get; set; }

        public List<CategoryNavButton> SubNavButtons { get; set; }

        /// <summary>
        /// Matches Text exactly and case-sensitively, giving hex digits without a leading '#'. A
        /// null or unknown Text gives "222222".
        /// </summary>
        public string BackgroundColor => this.Text switch
        {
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
            _ => "222222"
        };
        /// <summary>
        /// "Sweets and Snacks" becomes "sweetsandsnacks", and a null Text gives an empty string.
        /// </summary>
        public string CategoryImage => this.Text?.ToLower().Replace(" ","") ?? "";
    }
}
