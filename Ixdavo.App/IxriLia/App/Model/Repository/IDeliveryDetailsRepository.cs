/*
 * Local store of delivery details per order. It saves single or batched records, attaches items,
 * updates the receipt and PIN, and runs per-order checks on prices and stock.
 */
using System.Collections.Generic;
using IxriLia.App.Data.Models;

namespace IxriLia.App.Model.Repository
{
	public interface IDeliveryDetailsRepository
	{
		/// <summary>
		/// Both InsertOrReplace overloads take the same keepOrderChanges switch.
		/// </summary>
		void InsertOrReplace(DeliveryDetails deliveryDetails, bool keepOrderChanges);

		DeliveryDetails Get(long orderId);

		void StoreItems(long orderId, int shopId, IEnumerable<DeliveryItemAndName> items);

		List<DeliveryDetails> GetAllDeliveryDetails();

        void InsertOrReplace(List<DeliveryDetails> deliveryDetails, bool keepOrderChanges);

        bool UpdateOrderReceiptFilename(long orderId, string receiptFilename);

        bool UpdateCorrectPin(long orderId, string pin);

        bool AllPricesEntered(long orderId);

	    bool TooManyOutOfStock(long orderId);
	}
}
