/*
 * Runs a step-by-step questionnaire that a driver answers when pricing one delivery item: whether
 * it was found, any substitution, how many were found, and the price. The outcome is written into
 * EditDeliveryItem and the page is popped. Reset builds eight QandA steps whose actions call
 * ShowQuestion to move between them, and it reads EditDeliveryItem, so the item must be assigned
 * first. Prices are typed as text and parsed by TryParseNumber. ObtainTotalPrice decides whether a
 * price is per item or a total, and ChangeObtainTotalPriceCalculations rescales typed prices when
 * it flips. EnterNewPrice and EnterSubstitution both convert to a total, apply
 * CompensateForNoDecimalPoint and a maximum, and write to the item only after every check passes.
 */
#region

using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Ixdavo.App.Interfaces;
using IxriLia.App.Base;
using IxriLia.App.Controllers;
using IxriLia.App.Data.Models;
using IxriLia.App.Helpers;
using IxriLia.App.Pages.Drivers;
using Xamarin.Forms;

#endregion

namespace IxriLia.App.ViewModels
{
    public class EditPriceBoxViewModel : BaseViewModel
    {
        private readonly INavigationController _navigationController;
        private readonly IPhoneCall _phoneCall;
        private DeliveryItemAndName _editDeliveryItem;
        private Entry _editPriceEntry;
        private string _newPrice;
        private string _newPriceError;
        private string _newPriceMessage;
        private bool _showEditBox;
        private string _substitutionError;
        private string _substitutionName;
        private string _substitutionPrice;
        private int _question;
        private string _purchasedQuantity;
        private string _purchasedQuantityError;

        public EditPriceBoxViewModel(INavigationController navigationController, IPhoneCall phoneCall)
        {
            _navigationController = navigationController;
            _phoneCall = phoneCall;
        }

        /// <summary>
        /// While no item is assigned this returns an empty string. In per-item mode a Unit of "1"
        /// or "" becomes " 1 item", so the text reads "Enter price for  1 item." In total mode it
        /// uses the typed PurchasedQuantity if there is one, otherwise QuantityDisplay, as in
        /// "ENTER TOTAL PRICE FOR ALL 3.".
        /// </summary>
        [DependsUpon(nameof(EditDeliveryItem))]
        public string NewPriceMessage
        {
            get
            {
                if (EditDeliveryItem == null)
                    return string.Empty;

                var unit = EditDeliveryItem.Unit == "1" || EditDeliveryItem.Unit == "" ? " 1 item" : EditDeliveryItem.Unit;
                var baseMessage = $"Enter price for {unit}.";
                if (!ObtainTotalPrice)
                    return baseMessage;

                return
                    $"ENTER TOTAL PRICE FOR ALL {(string.IsNullOrEmpty(PurchasedQuantity) ? EditDeliveryItem.QuantityDisplay : PurchasedQuantity)}.";
            }
        }

        /// <summary>
        /// Bold only while prices are entered as totals. ObtainTotalPrice raises no change itself,
        /// so ChangeObtainTotalPriceCalculations notifies this property by hand.
        /// </summary>
        [DependsUpon(nameof(EditDeliveryItem))]
        public FontAttributes NewPriceMessageAttributes => ObtainTotalPrice ? FontAttributes.Bold : FontAttributes.None;

        /// <summary>
        /// Each read of a command property here builds a new Command. SetPriceCommand runs the same
        /// validation as finishing input in EditPriceEntry.
        /// </summary>
        public ICommand SetPriceCommand => new Command(EnterNewPrice);

        /// <summary>
        /// Marks the item confirmed and not in stock, clears its substitution name and pops the
        /// page. It runs no validation and leaves the price fields as they are.
        /// </summary>
        public ICommand OutOfStockCommand => new Command(() =>
                                                  {
                                                      EditDeliveryItem.InStock = false;
                                                      EditDeliveryItem.Confirmed = true;
                                                      EditDeliveryItem.SubstitutiionName = "";
                                                      _navigationController.PopAsync();
                                                  });

        /// <summary>
        /// A plain auto-property, so setting it raises no change notification. Code that flips it
        /// also calls ChangeObtainTotalPriceCalculations to rescale prices and refresh the
        /// dependent texts.
        /// </summary>
        public bool ObtainTotalPrice { get; set; }

        public ICommand SetSubstitutionCommand => new Command(EnterSubstitution);

        /// <summary>
        /// Dials DeliveryPhone, while CallUsCommand dials OurPhone; both numbers must be set on the
        /// view model before use.
        /// </summary>
        public ICommand CallCustomerCommand => new Command(async () =>
                                                {
                                                    await _phoneCall.MakeQuickCall(DeliveryPhone);
                                                });

        public ICommand CallUsCommand => new Command(async () =>
                                          {
                                              await _phoneCall.MakeQuickCall(OurPhone);
                                          });

        public string OurPhone { get; set; }

        /// <summary>
        /// Flips the mode first, because the rescaling below reads the new value to choose between
        /// multiplying and dividing.
        /// </summary>
        public ICommand ChangeObtainTotalPrice => new Command(() =>
                                                       {
                                                           ObtainTotalPrice = !ObtainTotalPrice;
                                                           ChangeObtainTotalPriceCalculations();
                                                       });

        /// <summary>
        /// Quantity is PurchasedQuantityDecimal, falling back to the requested quantity when that
        /// is zero. Each price that parses is multiplied in total mode and divided in per-item
        /// mode, then formatted to two decimals. For example, NewPrice "1.50" with quantity 4
        /// becomes "6.00" on switching to total and "1.50" again on switching back. Empty or
        /// unparseable prices stay as typed.
        /// </summary>
        private void ChangeObtainTotalPriceCalculations()
        {
            decimal result, quantity = PurchasedQuantityDecimal == 0 ? EditDeliveryItem.Quantity : PurchasedQuantityDecimal;
            if (TryParseNumber(NewPrice, out result))
                NewPrice = string.Format("{0:0.00}", ObtainTotalPrice ? result * quantity : result / quantity);
            if (TryParseNumber(SubstitutionPrice, out result))
                SubstitutionPrice = string.Format("{0:0.00}", ObtainTotalPrice ? result * quantity : result / quantity);
            // These are raised explicitly because changing ObtainTotalPrice does not notify them.
            NotifyProperty(nameof(NewPriceMessage));
            NotifyProperty(nameof(NewPriceMessageAttributes));
            NotifyProperty(nameof(ChangeObtainTotalPriceText));
        }

        /// <summary>
        /// Returns empty when exactly one item was requested, so the toggle shows no text.
        /// Otherwise it offers the mode opposite to the current one. EditDeliveryItem must already
        /// be assigned.
        /// </summary>
        public string ChangeObtainTotalPriceText
        {
            get
            {
                if (EditDeliveryItem.Quantity == 1M)
                    return "";

                return !ObtainTotalPrice
                    ? "Or tap here to change to enter the total price of all " + EditDeliveryItem.QuantityDisplay + "."
                    : "Or tap here to change to enter price of each item.";
            }
        }

        public bool ShowEditBox
        {
            get => _showEditBox;
            set => SetProperty(ref _showEditBox, value);
        }

        public string NewPrice
        {
            get => _newPrice;
            set => SetProperty(ref _newPrice, value);
        }

        public string PurchasedQuantity
        {
            get => _purchasedQuantity;
            set => SetProperty(ref _purchasedQuantity, value);
        }

        /// <summary>
        /// Returns the parsed typed quantity, or the requested quantity when the text is null,
        /// empty or does not parse. For example, with PurchasedQuantity null and Quantity 3 the
        /// result is 3.
        /// </summary>
        public decimal PurchasedQuantityDecimal => TryParseNumber(PurchasedQuantity, out decimal result)
                                                       ? result
                                                       : EditDeliveryItem.Quantity;

        public string SubstitutionPrice
        {
            get => _substitutionPrice;
            set => SetProperty(ref _substitutionPrice, value);
        }

        public string SubstitutionName
        {
            get => _substitutionName;
            set => SetProperty(ref _substitutionName, value);
        }

        public string NewPriceError
        {
            get => _newPriceError;
            set => SetProperty(ref _newPriceError, value);
        }

        public string PurchasedQuantityError
        {
            get => _purchasedQuantityError;
            set => SetProperty(ref _purchasedQuantityError, value);
        }

        public string SubstitutionError
        {
            get => _substitutionError;
            set => SetProperty(ref _substitutionError, value);
        }

        public DeliveryItemAndName EditDeliveryItem
        {
            get => _editDeliveryItem;
            set => SetProperty(ref _editDeliveryItem, value);
        }

        private bool HasSubstitutionName => !string.IsNullOrEmpty(SubstitutionName);

        /// <summary>
        /// Each assignment adds a Completed handler to the new entry, so finishing input in that
        /// field submits the price through EnterNewPrice. The value must not be null, because the
        /// handler is attached straight away.
        /// </summary>
        public Entry EditPriceEntry
        {
            get => _editPriceEntry;
            set
            {
                _editPriceEntry = value;
                _editPriceEntry.Completed += (sender, args) => EnterNewPrice();
            }
        }

        public string DeliveryPhone { get; set; }

        /// <summary>
        /// A per-item price is first made a total, so 1.20 each for 3 items gives 3.60. The limit
        /// is MaxNewTotalPrice, or MaxSubstitutionPrice once a substitution name is set. The error
        /// shows the limit in the mode being typed: in per-item mode a 6.00 maximum over 3 items
        /// reads "Maximum cost is £2.00".
        /// </summary>
        private void EnterNewPrice()
        {
            if (TryParseNumber(NewPrice, out decimal newTotalAmount))
            {
                decimal totalPrice = ObtainTotalPrice ? newTotalAmount : newTotalAmount * PurchasedQuantityDecimal;
                // Compensation runs on the total, after the per-item conversion, so typed pence
                // are judged against the whole-order limit.
                totalPrice = CompensateForNoDecimalPoint(totalPrice);
                var maxNewTotalPrice = string.IsNullOrEmpty(SubstitutionName)
                                          ? EditDeliveryItem.MaxNewTotalPrice
                                          : EditDeliveryItem.MaxSubstitutionPrice;
                if (totalPrice > maxNewTotalPrice)
                {
                    NewPriceError = $"Maximum cost is £{(ObtainTotalPrice ? maxNewTotalPrice : maxNewTotalPrice / PurchasedQuantityDecimal):0.00}";
                    return;
                }

                // Commits quantity, total, stock flag, entry mode and substitution name together,
                // then leaves the page. A failed check returns before this point, so the item is
                // never left half-updated.
                EditDeliveryItem.PurchasedQuantity = PurchasedQuantityDecimal;
                EditDeliveryItem.NewTotalAmount = totalPrice;
                EditDeliveryItem.InStock = true;
                EditDeliveryItem.ObtainTotalPrice = ObtainTotalPrice;
                EditDeliveryItem.SubstitutiionName = SubstitutionName;
                _navigationController.PopAsync();
            }
            else
            {
                // Reached for empty text or text that does not parse as a number.
                NewPriceError = "Please enter a price";
            }
        }

        /// <summary>
        /// Treats a whole-number total above ten times MaxNewTotalPrice as pence typed without a
        /// decimal point, and divides it by 100. With a 4.00 maximum, "250" gives 250, which
        /// exceeds 40 and has no fraction, so it becomes 2.50. "25" stays 25 and then fails the
        /// maximum check, and "250.5" is kept because it has a fraction. The comparison uses
        /// MaxNewTotalPrice even when called from EnterSubstitution.
        /// </summary>
        private decimal CompensateForNoDecimalPoint(decimal newTotalAmount)
        {
            var decimalPart = newTotalAmount - Math.Truncate(newTotalAmount);
            if (newTotalAmount > EditDeliveryItem.MaxNewTotalPrice * 10M && decimalPart == 0M)
                newTotalAmount = newTotalAmount / 100;
            return newTotalAmount;
        }

        /// <summary>
        /// Removes spaces, then replaces every character that is not a digit with '.', and parses
        /// with the invariant culture allowing only a decimal point. So "1,50" gives 1.50, "1 000"
        /// gives 1000 and null gives false. "1,000.50" becomes "1.000.50" and fails. Quantities are
        /// parsed the same way.
        /// </summary>
        public static bool TryParseNumber(string price, out decimal newPrice)
        {
            price = Regex.Replace((price ?? "").Replace(" ", ""), @"[^\d]", ".");
            return decimal.TryParse(price, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out newPrice);
        }

        /// <summary>
        /// Requires a description first. It then follows the steps of EnterNewPrice, except that
        /// the limit is always MaxSubstitutionPrice and errors go to SubstitutionError. On success
        /// the item is committed the same way, including the substitution name.
        /// </summary>
        private void EnterSubstitution()
        {
            if (!HasSubstitutionName)
            {
                SubstitutionError = "Please enter a description";
                return;
            }

            if (TryParseNumber(SubstitutionPrice, out decimal newTotalAmount))
            {
                decimal totalPrice = ObtainTotalPrice ? newTotalAmount : newTotalAmount * PurchasedQuantityDecimal;
                totalPrice = CompensateForNoDecimalPoint(totalPrice);
                if (totalPrice > EditDeliveryItem.MaxSubstitutionPrice)
                {
                    SubstitutionError =
                        $"Maximum cost is £{(ObtainTotalPrice ? EditDeliveryItem.MaxSubstitutionPrice : EditDeliveryItem.MaxSubstitutionPrice / PurchasedQuantityDecimal):0.00}";
                    return;
                }

                EditDeliveryItem.PurchasedQuantity = PurchasedQuantityDecimal;
                EditDeliveryItem.NewTotalAmount = totalPrice;
                EditDeliveryItem.ObtainTotalPrice = ObtainTotalPrice;
                EditDeliveryItem.InStock = true;
                EditDeliveryItem.SubstitutiionName = SubstitutionName;
                _navigationController.PopAsync();
            }
            else
            {
                SubstitutionError = "Please enter a price";
            }
        }

        /// <summary>
        /// Appends the unit unless it is "1" or no item is set, with no space in between:
        /// PurchasedQuantity "3" and Unit "kg" give "Total price of all 3kg".
        /// </summary>
        [DependsUpon(nameof(PurchasedQuantity))]
        public string TotalPriceOfAllItems =>
            "Total price of all " + PurchasedQuantity + (EditDeliveryItem != null && EditDeliveryItem.Unit != "1" ? EditDeliveryItem.Unit : "");

        /// <summary>
        /// Rebuilds all eight steps on every call. It must run after EditDeliveryItem is assigned,
        /// because step 4's text and step 1's No action read it, and before any ShowQuestion call,
        /// which touches all eight. If a substitution name is already set, the current NewPrice
        /// moves into SubstitutionPrice and NewPrice is cleared, so the earlier figure reappears in
        /// the substitution field.
        /// </summary>
        public void Reset()
        {
            NewPriceError = "";
            // Yes clears any substitution name and moves on to quantity or price. No goes to the
            // substitution question (step 2) only when the item has a SubstitutionMessage;
            // otherwise it goes straight to the out-of-stock step (step 8).
            Question1 = new QandA
                        {
                            Question = "Have you found this product?",
                            ResetAction = () => ShowQuestion(1),
                            YesAction = () =>
                                        {
                                            NewPriceError = "";
                                            SubstitutionName = "";
                                            CheckAskQuantity();
                                        },
                            NoAction = () =>
                                       {
                                           NewPriceError = "";
                                           ShowQuestion(string.IsNullOrEmpty(EditDeliveryItem.SubstitutionMessage) ? 8 : 2);
                                       },
                            QuestionIsVisible = true,
                            AnswerIsVisible = true
                        };
            // Yes opens the description step and asks the view to focus the substitution name
            // field; No goes to the out-of-stock step.
            Question2 = new QandA
                        {
                            Question = "Have you found a substitution?",
                            ResetAction = () => ShowQuestion(2),
                            YesAction = () =>
                                        {
                                            ShowQuestion(3);
                                            MessagingHelper.Send(this, MessagingHelper.Message.FocusSubstitutionName);
                                        },
                            NoAction = () => ShowQuestion(8)
                        };
            // Yes records the typed description as this step's answer, then continues as for a
            // found product.
            Question3 = new QandA
                        {
                            Question = "Enter a description:",
                            ResetAction = () => ShowQuestion(3),
                            YesAction = () =>
                                        {
                                            Question3.Answer = SubstitutionName;
                                            CheckAskQuantity();
                                        }
                        };
            // Reached only when more than one item was requested. Yes fills PurchasedQuantity with
            // the requested quantity and opens the mode choice; No asks for the count found and
            // focuses the quantity field.
            Question4 = new QandA
                        {
                            Question = "The customer has requested " + EditDeliveryItem.QuantityDisplay + " of these. " +
                                       "Have you found all " + EditDeliveryItem.QuantityDisplay + "?",
                            ResetAction = () => ShowQuestion(4),
                            YesAction = () =>
                                        {
                                            ShowQuestion(6);
                                            PurchasedQuantity = EditDeliveryItem.Quantity.ToString();
                                        },
                            NoAction = () =>
                                       {
                                           ShowQuestion(5);
                                           MessagingHelper.Send(this, MessagingHelper.Message.FocusQuantity);
                                       }
                        };
            // An unparseable count sets an error and keeps the answer input visible. A count of
            // exactly 1 skips the mode choice and goes straight to the price, with focus. Any
            // other count goes to step 6.
            Question5 = new QandA
                        {
                            Question = "How many have you been able to find?",
                            ResetAction = () => ShowQuestion(5),
                            NumberAction = () =>
                                      {
                                          if (!TryParseNumber(PurchasedQuantity, out decimal quantity))
                                          {
                                              PurchasedQuantityError = "Invalid quantity.";
                                              Question5.AnswerIsVisible = true;
                                              return;
                                          }

                                          ShowQuestion(quantity == 1 ? 7 : 6);
                                          Question5.Answer = PurchasedQuantity;
                                          if (quantity == 1)
                                              MessagingHelper.Send(this, MessagingHelper.Message.FocusPrice);
                                      }
                        };
            // Yes selects total price and No selects per-item price. Prices are rescaled only when
            // the mode actually changes, so repeating an answer does not multiply or divide them
            // twice.
            Question6 = new QandA
                        {
                            Question = "Do you want to enter the price per item or the total price?",
                            ResetAction = () => ShowQuestion(6),
                            YesAction = () =>
                                        {
                                            if (!ObtainTotalPrice)
                                            {
                                                ObtainTotalPrice = true;
                                                ChangeObtainTotalPriceCalculations();
                                            }

                                            Question6.Answer = "Total price";
                                            ShowQuestion(7);
                                            MessagingHelper.Send(this, MessagingHelper.Message.FocusPrice);
                                        },
                            NoAction = () =>
                                       {
                                           if (ObtainTotalPrice)
                                           {
                                               ObtainTotalPrice = false;
                                               ChangeObtainTotalPriceCalculations();
                                           }

                                           Question6.Answer = "Price per item";
                                           ShowQuestion(7);
                                           MessagingHelper.Send(this, MessagingHelper.Message.FocusPrice);
                                       }
                        };
            // This step has no Yes or No action. Its reset reopens the step and refocuses the
            // price field.
            Question7 = new QandA
                        {
                            Question = "Please enter the price.",
                            ResetAction = () =>
                                          {
                                              ShowQuestion(7);
                                              MessagingHelper.Send(this, MessagingHelper.Message.FocusPrice);
                                          }
                        };
            Question8 = new QandA
                        {
                            Question = "Set product out of stock",
                            ResetAction = () => ShowQuestion(8)
                        };

            // Opening step 1 also clears the answers of steps 2 to 8 left from an earlier item.
            ShowQuestion(1);
            PurchasedQuantity = null;
            SubstitutionError = "";
            if (HasSubstitutionName)
            {
                SubstitutionPrice = NewPrice;
                NewPrice = "";
            }
            else
            {
                SubstitutionPrice = "";
            }
        }

        /// <summary>
        /// A single requested item skips the quantity and mode questions and goes straight to the
        /// price, with the field focused; otherwise the step 4 question is asked.
        /// </summary>
        private void CheckAskQuantity()
        {
            ShowQuestion(EditDeliveryItem.Quantity == 1 ? 7 : 4);
            if (EditDeliveryItem.Quantity == 1)
                MessagingHelper.Send(this, MessagingHelper.Message.FocusPrice);
        }

        /// <summary>
        /// Shows only step q and clears the answers of every later-numbered step, so going back
        /// drops answers that depended on the revisited step and keeps the earlier ones. For
        /// example, ShowQuestion(5) clears steps 6 to 8 and keeps 1 to 4. A value outside 1 to 8
        /// hides every step and clears nothing. All eight steps must exist, which Reset ensures.
        /// </summary>
        public void ShowQuestion(int q)
        {
            Question1.IsVisible = q == 1;
            if (q == 1)
            {
                Question2.Answer = null;
                Question3.Answer = null;
                Question4.Answer = null;
                Question5.Answer = null;
                Question6.Answer = null;
                Question7.Answer = null;
                Question8.Answer = null;
            }

            Question2.IsVisible = q == 2;
            if (q == 2)
            {
                Question3.Answer = null;
                Question4.Answer = null;
                Question5.Answer = null;
                Question6.Answer = null;
                Question7.Answer = null;
                Question8.Answer = null;
            }

            Question3.IsVisible = q == 3;
            if (q == 3)
            {
                Question4.Answer = null;
                Question5.Answer = null;
                Question6.Answer = null;
                Question7.Answer = null;
                Question8.Answer = null;
            }

            Question4.IsVisible = q == 4;
            if (q == 4)
            {
                Question5.Answer = null;
                Question6.Answer = null;
                Question7.Answer = null;
                Question8.Answer = null;
            }

            Question5.IsVisible = q == 5;
            if (q == 5)
            {
                Question6.Answer = null;
                Question7.Answer = null;
                Question8.Answer = null;
            }

            Question6.IsVisible = q == 6;
            if (q == 6)
            {
                Question7.Answer = null;
                Question8.Answer = null;
            }

            Question7.IsVisible = q == 7;
            if (q == 7)
            {
                Question8.Answer = null;
            }

            Question8.IsVisible = q == 8;
        }

        public QandA Question1 { get; set; }
        public QandA Question2 { get; set; }
        public QandA Question3 { get; set; }
        public QandA Question4 { get; set; }
        public QandA Question5 { get; set; }
        public QandA Question6 { get; set; }
        public QandA Question7 { get; set; }
        public QandA Question8 { get; set; }
    }
}
