/*
 * Provide the view models for the driver's side menu. Each item carries an order id, title, detail
 * and selection state that notify bindings when changed. Tapping an item runs MenuCommand, which
 * broadcasts a page-select message with the item itself as sender. Invites items add a bindable
 * label; orders items add nothing.
 */
using System.Windows.Input;
using IxriLia.App.Base;
using IxriLia.App.Helpers;
using Xamarin.Forms;

namespace IxriLia.App.ViewModels
{
    public class OrdersMenuItem : DriverMenuItem
    {
        
    }

    public class InvitesMenuItem : DriverMenuItem
    {
        private string _label;

        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value, nameof(Label)); }
        }
    }

    public abstract class DriverMenuItem : BaseViewModel
    {
        private string _detail;
        private bool _selected;
        private string _title;
        private long _orderId;
        public DriverMenuItem()
        {
            // The command is built per instance, so the message always identifies which item was
            // tapped.
            MenuCommand = new Command(()=>
            {
                // The message carries an empty argument; receivers get only the sending item.
                MessagingHelper.Send(this, MessagingHelper.Message.DriverPageSelect, "");
            });
        }

        public virtual long OrderId
        {
            get { return _orderId; }
            set { SetProperty(ref _orderId, value, nameof(OrderId)); }
        }

        public virtual string Title
        {
            get { return _title;}
            set { SetProperty(ref _title, value, nameof(Title)); }
        }

        public virtual string Detail
        {
            get { return _detail; }
            set { SetProperty(ref _detail, value, nameof(Detail));}
        }

        public virtual bool Selected
        {
            get { return _selected;}
            set
            {
                SetProperty(ref _selected, value, nameof(Selected));
            }
        }

        public ICommand MenuCommand { get; set; }     
    }
}
