/*
 * Backs the fuel-ordering screen. It holds the bindable state for one selected fuel delivery: how
 * much to order (a gallon count, a dollar amount or a fill), the optional and fixed extra charges,
 * promo codes, coupons and the displayed totals, and at the end it hands all of this to the
 * payment step. Data comes in through MvvmLight messages registered in the constructor. A
 * LoginModel message loads the deliveries, the tank-fill choices and the coupons. An int message
 * reloads the selected delivery's details. String messages validate typed amounts or switch the
 * controls off. Most edits set needToUpdate and finish in UpdateOrderInfo, which asks
 * OrderFuelModel to price the order and rewrites the amounts, taxes, total and info lines. Amounts
 * are kept as currency strings, and "FILL" and "TBD" mark an open-ended fill order. ContinueOrder
 * opens the payment page and sends it an OrderFuelPaymentModel and the LoginModel.
 */
using phoneApp.Business_Entities;
using phoneApp.ListviewTemplates;
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.Views;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using XamForms.Controls;

namespace phoneApp.ViewModels
{
    /// <summary>
    /// Every bindable property raises change notification through InvokePropertyChanged, naming
    /// itself with a literal string, so renaming a property means changing that string too or the
    /// view stops updating.
    /// </summary>
    public class OrderFuelViewModel : BaseViewModel
    {
        private string fillTaxTotal = "";
        /// <summary>
        /// Overwritten by each promo detail row in ApplyPromoAsync, so it holds the last row's
        /// ProductType; ContinueOrder copies it to the payment model as PromoInvId.
        /// </summary>
        private int? promoInvId = 0;
        /// <summary>
        /// Set from the last promo row's promoType in ApplyPromoAsync and forwarded as PromoType;
        /// it stays 0 until a promo lookup returns a row.
        /// </summary>
        private int promoType;
        private string promoName = "";
        /// <summary>
        /// Tax total from the most recent pricing call in UpdateOrderInfo; ContinueOrder sends it
        /// as RealTaxes and as the line item's TaxAmount.
        /// </summary>
        private decimal _realTaxes;
        /// <summary>
        /// SubTotal from the most recent pricing call; ContinueOrder sends it as RealTotal and as
        /// the line item's LineItemTotal.
        /// </summary>
        private decimal _realTotal;
        /// <summary>
        /// Public flag; while it is true, TankFillSelectedValue ignores new selections and raises
        /// no change notification for them.
        /// </summary>
        public bool unloaded;
        /// <summary>
        /// Set to true while ChangeSelectedDelivery rebuilds charges for a newly fetched record,
        /// and set back to false just before that method reprices.
        /// </summary>
        private bool DeliveryLoaded;
        /// <summary>
        /// Copied from the pricing result's DeliveryDate in UpdateOrderInfo, and forwarded
        /// unchanged by ContinueOrder.
        /// </summary>
        private DateTime DateScheduled;

        /// <summary>
        /// Registers one handler per payload type with the default messenger, so any string,
        /// LoginModel or int sent to this recipient ends up here. The int's value is ignored; it
        /// only triggers a reload of whatever SelectedDelivery currently holds.
        /// </summary>
        public OrderFuelViewModel()
        {
            // Static, so one flag is shared by every instance; each construction sets it to true.
            OrderFuelViewModel.isMessageLoaded = true;
            // String payloads act as commands. ReceiveMessage acts on Validate, Validate2,
            // Unregister and Entered, and any other text has no effect.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>(this, async (action) =>
            {
                await ReceiveMessage(action);
            }
            );
            // ReceiveMessageAsync is async void, so this handler starts it without waiting. Its
            // failures are handled inside its own catch block.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<LoginModel>(this, action =>
            {
                ReceiveMessageAsync(action);
            }
            );
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<int>(this, async (action) =>
            {
                await ChangeSelectedDelivery();
            }
            );

            // The model is built with a reference back to this view model. The handlers above use
            // _model only when a message arrives.
            _model = new OrderFuelModel(this);
            // Stores the backgrounds as they stand at construction. The toggle setters put these
            // values back on whichever box is not highlighted in LimeGreen.
            _originalGallonsBackground = GallonsBackground;
            _originalAmountBackground = AmountBackground;
        }

        /// <summary>
        /// Each read builds a new DelegateCommand around ApplyPromoAsync with no can-execute check,
        /// so the command runs every time the bound control fires it.
        /// </summary>
        public DelegateCommand ApplyPromoCodeCommand
        {
            get
            {
                return new DelegateCommand(this.ApplyPromoAsync);
            }
        }

        private bool _controlsEnabled = true;

        /// <summary>
        /// Same pattern as ApplyPromoCodeCommand: a fresh command around ApplyCouponAsync on every
        /// read, with no can-execute check.
        /// </summary>
        public DelegateCommand ApplyCouponCommand
        {
            get
            {
                return new DelegateCommand(this.ApplyCouponAsync);
            }
        }

        /// <summary>
        /// Wraps ContinueOrder. The phone-number checks inside that method are the only gate before
        /// the payment page opens.
        /// </summary>
        public DelegateCommand ContinueOrderCommand
        {
            get
            {
                return new DelegateCommand(this.ContinueOrder);
            }
        }

        private bool _provinceListVisible;
        /// <summary>
        /// Always set opposite to StateListVisible by GetUnitOfMeasurement, so exactly one region
        /// list is shown after login.
        /// </summary>
        public bool ProvinceListVisible
        {
            get { return _provinceListVisible; }
            set
            {
                _provinceListVisible = value;
                InvokePropertyChanged("ProvinceListVisible");
            }
        }

        private bool _stateListVisible;
        public bool StateListVisible
        {
            get { return _stateListVisible; }
            set
            {
                _stateListVisible = value;
                InvokePropertyChanged("StateListVisible");
            }
        }

        private bool _notTBDVisible = true;
        /// <summary>
        /// Kept as the inverse of TBDVisible by that property's setter. Assigning it directly would
        /// let the two fall out of step.
        /// </summary>
        public bool NotTBDVisible
        {
            get { return _notTBDVisible; }
            set
            {
                _notTBDVisible = value;
                InvokePropertyChanged("NotTBDVisible");
            }
        }

        private bool _tbdVisible = true;
        /// <summary>
        /// Assigning this also sets NotTBDVisible to the opposite value, so two bound controls
        /// switch together. Both flags start true until the first assignment in
        /// ReceiveMessageAsync.
        /// </summary>
        public bool TBDVisible
        {
            get { return _tbdVisible; }
            set
            {
                _tbdVisible = value;
                NotTBDVisible = !value;
                InvokePropertyChanged("TBDVisible");
            }
        }

        /// <summary>
        /// Cleared when the view sends "Entered". It is set again once Validate or Validate2
        /// finishes, or when either of them fails.
        /// </summary>
        public bool ControlsEnabled
        {
            get
            {
                return _controlsEnabled;
            }
            set
            {
                _controlsEnabled = value;
                InvokePropertyChanged("ControlsEnabled");
            }
        }

        private int _selectedDeliveryIndex;

        /// <summary>
        /// ReceiveMessageAsync sets this to 1 when exactly one delivery survives its filtering.
        /// </summary>
        public int SelectedDeliveryIndex
        {
            get
            {
                return _selectedDeliveryIndex;
            }
            set
            {
                _selectedDeliveryIndex = value;
                InvokePropertyChanged("SelectedDeliveryIndex");
            }
        }

        private Color _amountBackground;
        /// <summary>
        /// LimeGreen while dollar mode (PriceToggled) is on; the other toggles restore the value
        /// captured in the constructor.
        /// </summary>
        public Color AmountBackground
        {
            get
            {
                return _amountBackground;
            }
            set
            {
                _amountBackground = value;
                InvokePropertyChanged("AmountBackground");
            }
        }

        private Color _gallonsBackground;
        /// <summary>
        /// LimeGreen while gallon mode (GallonsToggled) is on; dollar and fill mode restore the
        /// constructor's value.
        /// </summary>
        public Color GallonsBackground
        {
            get
            {
                return _gallonsBackground;
            }
            set
            {
                _gallonsBackground = value;
                InvokePropertyChanged("GallonsBackground");
            }
        }

        private Color _originalAmountBackground;
        private Color _originalGallonsBackground;

        private bool _volumeDiscountVisible;
        /// <summary>
        /// Shown by TankFillSelectedValue when the previous pricing call returned volume discount
        /// entries, and hidden again when the delivery changes.
        /// </summary>
        public bool VolumeDiscountVisible
        {
            get
            {
                return _volumeDiscountVisible;
            }
            set
            {
                _volumeDiscountVisible = value;
                InvokePropertyChanged("VolumeDiscountVisible");
            }
        }

        public static bool isMessageLoaded;

        /// <summary>
        /// FullPricePerGallon from the last pricing call; forwarded to the payment model as
        /// TotalFull.
        /// </summary>
        private decimal totalFull = 0m;
        /// <summary>
        /// Dollar amount of an applied type-1 coupon. UpdateOrderInfo folds it into the negative
        /// promo total it sends for pricing. ApplyPromoAsync adds one to the row numbers it sends
        /// while this is above zero, because the coupon already holds a row.
        /// </summary>
        public decimal couponTotal = 0m;
        /// <summary>
        /// Amount of an applied coupon of any type other than 1. UpdateOrderInfo subtracts it from
        /// the quantity it prices: 150 gallons with a coupon of 10 are priced as 140.
        /// </summary>
        public decimal couponPerTotal = 0m;
        /// <summary>
        /// Coupon handed to the payment model. ApplyCouponAsync sets it; TankFillSelectedValue
        /// replaces it with an empty entity when the first listed coupon doesn't qualify.
        /// </summary>
        public CustomerCouponEntity _coupon = new CustomerCouponEntity();

        private string _couponName = "";
        /// <summary>
        /// Description of the first coupon in _couponsList. It is set only when that coupon passes
        /// the checks in TankFillSelectedValue.
        /// </summary>
        public string CouponName
        {
            get
            {
                return _couponName;
            }
            set
            {
                _couponName = value;
                InvokePropertyChanged("CouponName");
            }
        }

        private string _couponDetails = "";
        public string CouponDetails
        {
            get
            {
                return _couponDetails;
            }
            set
            {
                _couponDetails = value;
                InvokePropertyChanged("CouponDetails");
            }
        }

        private bool _couponsVisible;
        /// <summary>
        /// True when the first coupon qualifies for the banner. ApplyCouponAsync hides it after
        /// applying, and ChangeSelectedDelivery hides it on every reload.
        /// </summary>
        public bool CouponsVisible
        {
            get
            {
                return _couponsVisible;
            }
            set
            {
                _couponsVisible = value;
                InvokePropertyChanged("CouponsVisible");
            }
        }

        private bool _togglesVisible;
        /// <summary>
        /// Shown once a tank-fill value is chosen. It is hidden again on a delivery change, and for
        /// automatic deliveries that are locked to fill.
        /// </summary>
        public bool TogglesVisible
        {
            get
            {
                return _togglesVisible;
            }
            set
            {
                _togglesVisible = value;
                InvokePropertyChanged("TogglesVisible");
            }
        }

        /// <summary>
        /// Dirty flag, set by edits that change the priced quantity or the charges and cleared at
        /// the start of UpdateOrderInfo. The charge-list setters reprice only while it is set.
        /// </summary>
        private bool needToUpdate;

        private bool _ticketPrintedVisible;
        /// <summary>
        /// Reset to false at the start of every pricing call, and set to true only when pricing
        /// reports tickets out for an account that is not on hold.
        /// </summary>
        public bool TicketPrintedVisible
        {
            get
            {
                return _ticketPrintedVisible;
            }
            set
            {
                _ticketPrintedVisible = value;
                InvokePropertyChanged("TicketPrintedVisible");
            }
        }

        private int minGallons;

        /// <summary>
        /// tmpTicketsOut from the last pricing call; any value above zero hides the tank-fill
        /// picker.
        /// </summary>
        private int ticketsOut;

        private bool _discountVisible;
        /// <summary>
        /// Made visible once the summed flat promo amounts exceed zero. Nothing in this class sets
        /// it back to false.
        /// </summary>
        public bool DiscountVisible
        {
            get
            {
                return _discountVisible;
            }
            set
            {
                _discountVisible = value;
                InvokePropertyChanged("DiscountVisible");
            }
        }

        private bool _discountPerVisible;
        /// <summary>
        /// Like DiscountVisible, but for the summed per-gallon promo amounts.
        /// </summary>
        public bool DiscountPerVisible
        {
            get
            {
                return _discountPerVisible;
            }
            set
            {
                _discountPerVisible = value;
                InvokePropertyChanged("DiscountPerVisible");
            }
        }

        private string _discountTotal = "";
        /// <summary>
        /// Currency text of the summed flat promos. Coupon amounts are not included.
        /// </summary>
        public string DiscountTotal
        {
            get { return _discountTotal; }
            set
            {
                _discountTotal = value;
                InvokePropertyChanged("DiscountTotal");
            }
        }

        private string _discountPerTotal = "";
        public string DiscountPerTotal
        {
            get { return _discountPerTotal; }
            set
            {
                _discountPerTotal = value;
                InvokePropertyChanged("DiscountPerTotal");
            }
        }

        private bool _listsEnabled = true;

        /// <summary>
        /// Turned off while a charge moves between the two lists and turned back on afterwards, on
        /// the early-return paths and after a handled failure as well.
        /// </summary>
        public bool ListsEnabled
        {
            get
            {
                return _listsEnabled;
            }
            set
            {
                _listsEnabled = value;
                InvokePropertyChanged("ListsEnabled");
            }
        }

        private bool _totalDollarAmountVisible;
        /// <summary>
        /// Visible only in dollar mode: PriceToggled shows it when switched on and hides it when
        /// switched off, and the gallon and fill toggles also hide it.
        /// </summary>
        public bool TotalDollarAmountVisible
        {
            get
            {
                return _totalDollarAmountVisible;
            }
            set
            {
                _totalDollarAmountVisible = value;
                InvokePropertyChanged("TotalDollarAmountVisible");
            }
        }

        /// <summary>
        /// onHold flag from the last pricing call; while it is true the tank-fill picker is hidden,
        /// whatever the ticket count.
        /// </summary>
        private bool onHold;

        /// <summary>
        /// Volume-discount strings fetched at the end of UpdateOrderInfo. ChangeSelectedDelivery
        /// forwards each one to the view, and TankFillSelectedValue uses their count to show the
        /// discount section.
        /// </summary>
        private List<string> tempVolList = new List<string>();

        /// <summary>
        /// Rows for the payment page. Each row is a description, an optional ";" plus the promo
        /// inventory type, a negative currency amount and a row number, separated by commas.
        /// </summary>
        private List<string> promosList = new List<string>();

        private string _lblOrderOilInfoLine1 = "";
        private string _lblOrderOilInfoLine1_a = "";
        private string _lblOrderOilInfoLine1_b = "";
        private string _lblOrderOilInfoLine1_c = "";
        private string _lblOrderOilInfoLine2 = "";
        private string _lblOrderOilInfoLine3 = "";
        private string _lblOrderOilInfoLine4 = "";
        private string _lblOrderOilInfoLine5 = "";
        private string _lblOrderOilInfoLine6 = "";
        /// <summary>
        /// All info lines start visible. UpdateOrderInfo hides each one whose text from the pricing
        /// result is blank.
        /// </summary>
        private bool _lblOrderOilInfoLineVisible1 = true;
        private bool _lblOrderOilInfoLineVisible1_a = true;
        private bool _lblOrderOilInfoLineVisible1_b = true;
        private bool _lblOrderOilInfoLineVisible1_c = true;
        private bool _lblOrderOilInfoLineVisible2 = true;
        private bool _lblOrderOilInfoLineVisible3 = true;
        private bool _lblOrderOilInfoLineVisible4 = true;
        private bool _lblOrderOilInfoLineVisible5 = true;
        private bool _lblOrderOilInfoLineVisible6 = true;

        public bool lblOrderOilInfoLineVisible1
        {
            get { return _lblOrderOilInfoLineVisible1; }
            set
            {
                _lblOrderOilInfoLineVisible1 = value;
                InvokePropertyChanged("lblOrderOilInfoLineVisible1");
            }
        }
        public bool lblOrderOilInfoLineVisible1_a
        {
            get { return _lblOrderOilInfoLineVisible1_a; }
            set
            {
                _lblOrderOilInfoLineVisible1_a = value;
                InvokePropertyChanged("lblOrderOilInfoLineVisible1_a");
            }
        }
        public bool lblOrderOilInfoLineVisible1_b
        {
            get { return _lblOrderOilInfoLineVisible1_b; }
            set
            {
                _lblOrderOilInfoLineVisible1_b = value;
                InvokePropertyChanged("lblOrderOilInfoLineVisible1_b");
            }
        }

        public bool lblOrderOilInfoLineVisible1_c
        {
            get { return _lblOrderOilInfoLineVisible1_c; }
            set
            {
                _lblOrderOilInfoLineVisible1_c = value;
                InvokePropertyChanged("lblOrderOilInfoLineVisible1_c");
            }
        }
        public bool lblOrderOilInfoLineVisible2
        {
            get { return _lblOrderOilInfoLineVisible2; }
            set
            {
                _lblOrderOilInfoLineVisible2 = value;
                InvokePropertyChanged("lblOrderOilInfoLineVisible2");
            }
        }
        public bool lblOrderOilInfoLineVisible3
        {
            get { return _lblOrderOilInfoLineVisible3; }
            set
            {
                _lblOrderOilInfoLineVisible3 = value;
                InvokePropertyChanged("lblOrderOilInfoLineVisible3");
            }
        }
        public bool lblOrderOilInfoLineVisible4
        {
            get { return _lblOrderOilInfoLineVisible4; }
            set
            {
                _lblOrderOilInfoLineVisible4 = value;
                InvokePropertyChanged("lblOrderOilInfoLineVisible4");
            }
        }

        public bool lblOrderOilInfoLineVisible5
        {
            get { return _lblOrderOilInfoLineVisible5; }
            set
            {
                _lblOrderOilInfoLineVisible5 = value;
                InvokePropertyChanged("lblOrderOilInfoLineVisible5");
            }
        }

        public bool lblOrderOilInfoLineVisible6
        {
            get { return _lblOrderOilInfoLineVisible6; }
            set
            {
                _lblOrderOilInfoLineVisible6 = value;
                InvokePropertyChanged("lblOrderOilInfoLineVisible6");
            }
        }

        /// <summary>
        /// Besides pricing text, UpdateOrderInfo overwrites this with a call-the-office message
        /// when the fuel can't be ordered online or an automatic delivery is blocked by setting 9.
        /// </summary>
        public string lblOrderOilInfoLine1
        {
            get { return _lblOrderOilInfoLine1; }
            set
            {
                _lblOrderOilInfoLine1 = value;
                InvokePropertyChanged("lblOrderOilInfoLine1");
            }
        }
        public string lblOrderOilInfoLine1_a
        {
            get { return _lblOrderOilInfoLine1_a; }
            set
            {
                _lblOrderOilInfoLine1_a = value;
                InvokePropertyChanged("lblOrderOilInfoLine1_a");
            }
        }
        public string lblOrderOilInfoLine1_b
        {
            get { return _lblOrderOilInfoLine1_b; }
            set
            {
                _lblOrderOilInfoLine1_b = value;
                InvokePropertyChanged("lblOrderOilInfoLine1_b");
            }
        }

        public string lblOrderOilInfoLine1_c
        {
            get { return _lblOrderOilInfoLine1_c; }
            set
            {
                _lblOrderOilInfoLine1_c = value;
                InvokePropertyChanged("lblOrderOilInfoLine1_c");
            }
        }

        public string lblOrderOilInfoLine2
        {
            get { return _lblOrderOilInfoLine2; }
            set
            {
                _lblOrderOilInfoLine2 = value;
                InvokePropertyChanged("lblOrderOilInfoLine2");
            }
        }
        public string lblOrderOilInfoLine3
        {
            get { return _lblOrderOilInfoLine3; }
            set
            {
                _lblOrderOilInfoLine3 = value;
                InvokePropertyChanged("lblOrderOilInfoLine3");
            }
        }
        public string lblOrderOilInfoLine4
        {
            get { return _lblOrderOilInfoLine4; }
            set
            {
                _lblOrderOilInfoLine4 = value;
                InvokePropertyChanged("lblOrderOilInfoLine4");
            }
        }
        public string lblOrderOilInfoLine5
        {
            get { return _lblOrderOilInfoLine5; }
            set
            {
                _lblOrderOilInfoLine5 = value;
                InvokePropertyChanged("lblOrderOilInfoLine5");
            }
        }
        public string lblOrderOilInfoLine6
        {
            get { return _lblOrderOilInfoLine6; }
            set
            {
                _lblOrderOilInfoLine6 = value;
                InvokePropertyChanged("lblOrderOilInfoLine6");
            }
        }

        private bool _gallonsVisible;
        /// <summary>
        /// Set from the item's FuelOrdersAllowed, or from setting 21 when that is null. An
        /// automatic delivery locked to fill hides it.
        /// </summary>
        public bool GallonsVisible
        {
            get
            {
                return _gallonsVisible;
            }
            set
            {
                _gallonsVisible = value;
                InvokePropertyChanged("GallonsVisible");
            }
        }

        private bool _priceVisible;
        /// <summary>
        /// Controls whether dollar mode is offered. It follows the same FuelOrdersAllowed or
        /// setting-21 mapping as GallonsVisible.
        /// </summary>
        public bool PriceVisible
        {
            get
            {
                return _priceVisible;
            }
            set
            {
                _priceVisible = value;
                InvokePropertyChanged("PriceVisible");
            }
        }

        private bool _fillVisible;
        /// <summary>
        /// Controls whether fill mode is offered. It is false for FuelOrdersAllowed 3, 5 and 6, and
        /// for setting 21 value "3".
        /// </summary>
        public bool FillVisible
        {
            get
            {
                return _fillVisible;
            }
            set
            {
                _fillVisible = value;
                InvokePropertyChanged("FillVisible");
            }
        }

        private double _heightRequest;
        /// <summary>
        /// Height of the selected-charges list at 50 units per row, so three charges give 150.
        /// </summary>
        public double HeightRequest
        {
            get
            {
                return _heightRequest;
            }
            set
            {
                _heightRequest = value;
                InvokePropertyChanged("HeightRequest");
            }
        }

        private double _heightRequest2;
        /// <summary>
        /// Height of the available-charges list, also 50 units per row: four optional charges give
        /// 200.
        /// </summary>
        public double HeightRequest2
        {
            get
            {
                return _heightRequest2;
            }
            set
            {
                _heightRequest2 = value;
                InvokePropertyChanged("HeightRequest2");
            }
        }

        /// <summary>
        /// Charges on the order: the fixed ones, which arrive with CanMove false, plus any optional
        /// ones the user moved over. It is a plain List, so edits show in the view only when a new
        /// instance is assigned and notification fires.
        /// </summary>
        private List<AdditionalChargeItemTemplate> _additionalChargeList = new List<AdditionalChargeItemTemplate>();

        public List<AdditionalChargeItemTemplate> AdditionalChargeList
        {
            get
            {
                return _additionalChargeList;
            }
            set
            {
                _additionalChargeList = value;
                InvokePropertyChanged("AdditionalChargeList");
            }
        }

        private AdditionalChargeItemTemplate _additionalChargeSelectedIndex;
        /// <summary>
        /// Runs when the user taps a charge on the order. Null is ignored. A fixed charge stays
        /// where it is, but the list is reassigned as a copy so the view refreshes. A movable
        /// charge goes to the end of the available list, both heights are recomputed,
        /// AdditionalCharges is summed again, and pricing runs when needToUpdate is set.
        /// </summary>
        public AdditionalChargeItemTemplate AdditionalChargeSelectedIndex
        {
            get
            {
                return _additionalChargeSelectedIndex;
            }
            set
            {
                ListsEnabled = false;
                try
                {
                    // The view sets the selection back to null after each tap, and that null call
                    // ends here without moving anything.
                    if (value == null)
                    {
                        ListsEnabled = true;
                        return;
                    }
                    // Fixed charges built by ChangeSelectedDelivery have CanMove false, so the
                    // user can't remove them from the order.
                    if (!value.CanMove)
                    {
                        List<AdditionalChargeItemTemplate> tempList1 = new List<AdditionalChargeItemTemplate>();
                        foreach (AdditionalChargeItemTemplate temp1 in AdditionalChargeList)
                        {
                            tempList1.Add(temp1);
                        }
                        AdditionalChargeList = tempList1;
                        ListsEnabled = true;
                        return;
                    }
                    // Both lists are copied rather than edited in place, so the assignments below
                    // hand the binding new instances and trigger change notification.
                    List<AdditionalChargeItemTemplate> tempList2 = new List<AdditionalChargeItemTemplate>();
                    foreach (AdditionalChargeItemTemplate temp1 in AdditionalChargeList)
                    {
                        tempList2.Add(temp1);
                    }
                    tempList2.Remove(value);

                    List<AdditionalChargeItemTemplate> tempList3 = new List<AdditionalChargeItemTemplate>();
                    foreach (AdditionalChargeItemTemplate temp2 in AvailableAdditionalChargeList)
                    {
                        tempList3.Add(temp2);
                    }
                    tempList3.Add(value);

                    AdditionalChargeList = tempList2;
                    AvailableAdditionalChargeList = tempList3;

                    // Heights follow the new counts: moving one charge out of a list of three
                    // gives HeightRequest 100, and an available list of two grows to 150.
                    HeightRequest2 = AvailableAdditionalChargeList.Count * 50;
                    HeightRequest = AdditionalChargeList.Count * 50;

                    // Each LineTotal is converted to a string and parsed back as a decimal, which
                    // uses the current culture. Totals of 12.50 and 7.25 give "$19.75" below.
                    decimal total = 0m;
                    foreach (AdditionalChargeItemTemplate temp3 in AdditionalChargeList)
                    {
                        total = decimal.Parse(temp3.charges.LineTotal.ToString()) + total;
                    }

                    // The AdditionalCharges setter also recomputes Total from the sale amount,
                    // taxes, charges and flat promos.
                    AdditionalCharges = total.ToString("C");
                    // In fill mode a charge change alone doesn't mark the order dirty. It reprices
                    // only if an earlier edit left needToUpdate set.
                    if (!FillToggled)
                        needToUpdate = true;
                    // The field is never set to the tapped item. Raising the change afterwards
                    // tells the view the selection is empty again, so the same row can be tapped
                    // once more.
                    _additionalChargeSelectedIndex = null;
                    if (needToUpdate)
                        UpdateOrderInfo();
                    InvokePropertyChanged("AdditionalChargeSelectedIndex");
                }
                catch (Exception ex)
                {
                    // Shared failure handling: a generic alert is shown without awaiting it, the
                    // busy indicator is cleared, the exception text goes to
                    // EmailService.SendErrorLog, and the error is tracked in App Center Crashes
                    // with the current customer number.
                    App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    IsBusy = false;
                    EmailService.SendErrorLog(ex.ToString());
                    var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }

                // Reached after success and after a handled failure, so the lists are enabled
                // again either way.
                ListsEnabled = true;
            }
        }

        private List<AdditionalChargeItemTemplate> _availableAdditionalChargeList = new List<AdditionalChargeItemTemplate>();

        public List<AdditionalChargeItemTemplate> AvailableAdditionalChargeList
        {
            get
            {
                return _availableAdditionalChargeList;
            }
            set
            {
                _availableAdditionalChargeList = value;
                InvokePropertyChanged("AvailableAdditionalChargeList");
            }
        }

        private AdditionalChargeItemTemplate _availableAdditionalChargeSelectedIndex;
        /// <summary>
        /// Mirror of AdditionalChargeSelectedIndex for the optional list. Every item here can be
        /// added, so there is no CanMove check. The tapped charge is appended to the order, removed
        /// from the available list, and the heights and AdditionalCharges total are recomputed.
        /// </summary>
        public AdditionalChargeItemTemplate AvailableAdditionalChargeSelectedIndex
        {
            get
            {
                return _availableAdditionalChargeSelectedIndex;
            }
            set
            {
                ListsEnabled = false;

                try
                {
                    if (value == null)
                    {
                        ListsEnabled = true;
                        return;
                    }
                    List<AdditionalChargeItemTemplate> tempList1 = new List<AdditionalChargeItemTemplate>();
                    foreach (AdditionalChargeItemTemplate temp1 in AdditionalChargeList)
                    {
                        tempList1.Add(temp1);
                    }
                    // Added charges go to the end of the order list, after the fixed charges built
                    // first by ChangeSelectedDelivery.
                    tempList1.Add(value);

                    List<AdditionalChargeItemTemplate> tempList2 = new List<AdditionalChargeItemTemplate>();
                    foreach (AdditionalChargeItemTemplate temp2 in AvailableAdditionalChargeList)
                    {
                        tempList2.Add(temp2);
                    }
                    tempList2.Remove(value);

                    AdditionalChargeList = tempList1;
                    AvailableAdditionalChargeList = tempList2;

                    HeightRequest2 = AvailableAdditionalChargeList.Count * 50;
                    HeightRequest = AdditionalChargeList.Count * 50;

                    // Only charges now on the order count: fixed charges of $15.00 plus an added
                    // $4.99 give "$19.99".
                    decimal total = 0;
                    foreach (AdditionalChargeItemTemplate temp3 in AdditionalChargeList)
                    {
                        total = decimal.Parse(temp3.charges.LineTotal.ToString()) + total;
                    }

                    AdditionalCharges = total.ToString("C");

                    if (!FillToggled)
                        needToUpdate = true;
                    // As in the other list's setter, the backing field stays null so the view sees
                    // no lasting selection and can select the same row again.
                    _availableAdditionalChargeSelectedIndex = null;
                    if (needToUpdate)
                        UpdateOrderInfo();
                    InvokePropertyChanged("AvailableAdditionalChargeSelectedIndex");
                }
                catch (Exception ex)
                {
                    App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    IsBusy = false;
                    EmailService.SendErrorLog(ex.ToString());
                    var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }

                ListsEnabled = true;
            }
        }

        private string _totalCharges;
        public string TotalCharges
        {
            get
            {
                return _totalCharges;
            }
            set
            {
                _totalCharges = value;
                InvokePropertyChanged("TotalCharges");
            }
        }

        /// <summary>
        /// Flat-amount promos, keyed by promo code, with nullable amounts read through Value. The
        /// sums built from it feed DiscountTotal, the Total recalculation and the negative promo
        /// total sent for pricing.
        /// </summary>
        private Dictionary<string, decimal?> promos = new Dictionary<string, decimal?>();
        /// <summary>
        /// Per-gallon promos keyed by code. Their sum is passed to pricing as the per-gallon
        /// discount and shown as DiscountPerTotal.
        /// </summary>
        private Dictionary<string, decimal?> promosPerGallon = new Dictionary<string, decimal?>();

        /// <summary>
        /// Grows by "promoID|amount," for each promo row posted in ApplyPromoAsync, and is sent to
        /// the payment model as it stands.
        /// </summary>
        private string promosSend = "";

        private OrderFuelModel _model;

        /// <summary>
        /// Loaded at the end of ReceiveMessageAsync. The banner check looks only at the first
        /// entry, while ApplyCouponAsync scans them all.
        /// </summary>
        private List<CustomerCouponEntity> _couponsList = new List<CustomerCouponEntity>();

        /// <summary>
        /// Fill starts as the active mode, so its control starts enabled; FillToggled's setter
        /// keeps this as its inverse.
        /// </summary>
        private bool _fillEnabled = true;

        private string _promoCode = "";
        public string PromoCode
        {
            get
            {
                return _promoCode;
            }
            set
            {
                _promoCode = value;
                InvokePropertyChanged("PromoCode");
            }
        }

        private string _paymentNotes = "";
        public string PaymentNotes
        {
            get
            {
                return _paymentNotes;
            }
            set
            {
                _paymentNotes = value;
                InvokePropertyChanged("PaymentNotes");
            }
        }

        private string _phoneNumber = "";
        /// <summary>
        /// ContinueOrder rejects a non-empty value shorter than 10 characters, and rejects an empty
        /// one when setting 1 is "1".
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }
            set
            {
                _phoneNumber = value;
                InvokePropertyChanged("PhoneNumber");
            }
        }

        #region Totals

        private string _deliveryCharge = "$0.00";
        /// <summary>
        /// Storing a delivery charge recomputes Total as sale amount plus taxes plus additional
        /// charges minus the flat promos. The delivery charge itself is not part of that sum. For
        /// example, $300.00 + $18.00 + $15.00 − $10.00 gives $323.00. A FILL or empty sale amount
        /// gives TBD and FILL instead.
        /// </summary>
        public string DeliveryCharge
        {
            get
            {
                return _deliveryCharge;
            }
            set
            {
                try
                {
                    decimal temp = 0;
                    // Only flat promos are subtracted here; per-gallon promos and coupons are left
                    // to the pricing call in UpdateOrderInfo.
                    foreach (var key in promos.Keys)
                    {
                        temp += promos[key].Value;
                    }
                    _deliveryCharge = value;
                    // Each string is parsed with NumberStyles.Currency in the current culture, so
                    // it must be in the form ToString("C") produced; anything else ends in the
                    // catch below.
                    if (AmountOfSale != "FILL" && AmountOfSale != "")
                        Total = (decimal.Parse(AmountOfSale, NumberStyles.Currency) + decimal.Parse(ApplicableTaxesAndFees, NumberStyles.Currency) + decimal.Parse(AdditionalCharges, NumberStyles.Currency) + (temp * (-1))).ToString("C");
                    else
                    {
                        Total = "TBD";
                        ApplicableTaxesAndFees = "FILL";
                    }
                }
                catch (Exception ex)
                {
                    App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    IsBusy = false;
                    EmailService.SendErrorLog(ex.ToString());
                    var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }
                InvokePropertyChanged("DeliveryCharge");
            }
        }

        private string _applicableTaxesAndFees = "$0.00";
        /// <summary>
        /// Holds the formatted tax total or the FILL marker. The setter only stores the value, so
        /// assigning taxes doesn't recompute Total.
        /// </summary>
        public string ApplicableTaxesAndFees
        {
            get
            {
                return _applicableTaxesAndFees;
            }
            set
            {
                try
                {
                    _applicableTaxesAndFees = value;
                }
                catch (Exception ex)
                {
                    App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    IsBusy = false;
                    EmailService.SendErrorLog(ex.ToString());
                    var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }
                InvokePropertyChanged("ApplicableTaxesAndFees");
            }
        }

        private string _additionalCharges = "$0.00";
        /// <summary>
        /// Same recalculation as DeliveryCharge, run whenever the charge lists change or
        /// ChangeSelectedDelivery sets the fixed-charge sum.
        /// </summary>
        public string AdditionalCharges
        {
            get
            {
                return _additionalCharges;
            }
            set
            {
                try
                {
                    decimal temp = 0;
                    foreach (var key in promos.Keys)
                    {
                        temp += promos[key].Value;
                    }
                    _additionalCharges = value;
                    if (AmountOfSale != "FILL" && AmountOfSale != "")
                        Total = (decimal.Parse(AmountOfSale, NumberStyles.Currency) + decimal.Parse(ApplicableTaxesAndFees, NumberStyles.Currency) + decimal.Parse(AdditionalCharges, NumberStyles.Currency) + (temp * (-1))).ToString("C");
                    else
                    {
                        Total = "TBD";
                        ApplicableTaxesAndFees = "FILL";
                    }
                }
                catch (Exception ex)
                {
                    App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    IsBusy = false;
                    EmailService.SendErrorLog(ex.ToString());
                    var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }
                InvokePropertyChanged("AdditionalCharges");
            }
        }

        private string _total = "$0.00";
        /// <summary>
        /// Either currency text or "TBD" for fill orders. ContinueOrder turns TBD into FILL for the
        /// payment page, and sets TotalInitial to 0 in that case.
        /// </summary>
        public string Total
        {
            get
            {
                return _total;
            }
            set
            {
                _total = value;
                InvokePropertyChanged("Total");
            }
        }

        #endregion

        private bool _deliveryChargeVisible;
        /// <summary>
        /// Shown when the quantity is under the minimum and the item has a below-minimum fee, that
        /// is when BelowMinFeeToChargeID is not -1.
        /// </summary>
        public bool DeliveryChargeVisible
        {
            get
            {
                return _deliveryChargeVisible;
            }
            set
            {
                _deliveryChargeVisible = value;
                InvokePropertyChanged("DeliveryChargeVisible");
            }
        }

        private bool _gallonsDeliverEnabled;
        /// <summary>
        /// Editable only in gallon mode; dollar and fill mode disable it.
        /// </summary>
        public bool GallonsDeliverEnabled
        {
            get
            {
                return _gallonsDeliverEnabled;
            }
            set
            {
                _gallonsDeliverEnabled = value;
                InvokePropertyChanged("GallonsDeliverEnabled");
            }
        }

        private bool _priceDeliverEnabled;
        /// <summary>
        /// Editable only in dollar mode; gallon and fill mode disable it.
        /// </summary>
        public bool PriceDeliverEnabled
        {
            get
            {
                return _priceDeliverEnabled;
            }
            set
            {
                _priceDeliverEnabled = value;
                InvokePropertyChanged("PriceDeliverEnabled");
            }
        }

        private bool _dollarSignVisible;
        /// <summary>
        /// Turned on in dollar mode and off in fill mode; gallon mode leaves it as it was.
        /// </summary>
        public bool DollarSignVisible
        {
            get
            {
                return _dollarSignVisible;
            }
            set
            {
                _dollarSignVisible = value;
                InvokePropertyChanged("DollarSignVisible");
            }
        }

        private string _fuelType = "";
        public string FuelType
        {
            get { return _fuelType; }
            set
            {
                _fuelType = value;
                InvokePropertyChanged("FuelType");
            }
        }

        private string _pricePerGallon = "";
        /// <summary>
        /// Shown with three decimals and a literal dollar sign through the format "${0:#,0.000}",
        /// so 3.4567 displays as "$3.457". UpdateOrderInfo compares this text with the newly
        /// formatted price to see whether the price moved.
        /// </summary>
        public string PricePerGallon
        {
            get { return _pricePerGallon; }
            set
            {
                _pricePerGallon = value;
                InvokePropertyChanged("PricePerGallon");
            }
        }

        private string _gallonsToDeliver = "";
        /// <summary>
        /// A whole-number string, or FILL in fill mode. Other methods parse it with double.Parse,
        /// decimal.Parse and int.Parse, so it has to stay numeric outside fill mode.
        /// </summary>
        public string GallonsToDeliver
        {
            get { return _gallonsToDeliver; }
            set
            {
                _gallonsToDeliver = value;
                InvokePropertyChanged("GallonsToDeliver");
            }
        }

        private string _amountOfSale = "";
        /// <summary>
        /// Currency text, FILL, or empty before the first mode is set. Several setters treat an
        /// empty value as "not yet computed" and skip the total.
        /// </summary>
        public string AmountOfSale
        {
            get { return _amountOfSale; }
            set
            {
                _amountOfSale = value;
                InvokePropertyChanged("AmountOfSale");
            }
        }

        private bool _instructionsVisible;
        public bool InstructionsVisible
        {
            get
            {
                return _instructionsVisible;
            }
            set
            {
                _instructionsVisible = value;
                InvokePropertyChanged("InstructionsVisible");
            }
        }

        private bool _gallonsEnabled;
        /// <summary>
        /// Inverse of GallonsToggled, set at the start of its setter.
        /// </summary>
        public bool GallonsEnabled
        {
            get
            {
                return _gallonsEnabled;
            }
            set
            {
                _gallonsEnabled = value;
                InvokePropertyChanged("GallonsEnabled");
            }
        }

        private bool _priceEnabled = true;
        public bool PriceEnabled
        {
            get
            {
                return _priceEnabled;
            }
            set
            {
                _priceEnabled = value;
                InvokePropertyChanged("PriceEnabled");
            }
        }

        public bool FillEnabled
        {
            get
            {
                return _fillEnabled;
            }
            set
            {
                _fillEnabled = value;
                InvokePropertyChanged("FillEnabled");
            }
        }

        private bool _additionalChargesVisible;
        public bool AdditionalChargesVisible
        {
            get
            {
                return _additionalChargesVisible;
            }
            set
            {
                _additionalChargesVisible = value;
                InvokePropertyChanged("AdditionalChargesVisible");
            }
        }

        private bool _gallonsToggled;
        /// <summary>
        /// The three toggles act as a radio group. Turning one on turns the other two off. Turning
        /// the active one off is undone, so the user can't leave all three off. The early return
        /// when the value is unchanged keeps the setters from calling each other endlessly.
        /// </summary>
        public bool GallonsToggled
        {
            get
            {
                return _gallonsToggled;
            }
            set
            {
                try
                {
                    if (_gallonsToggled == value)
                    {
                        return;
                    }
                    GallonsEnabled = !value;
                    _gallonsToggled = value;
                    // Entering gallon mode highlights the gallons box, resets the quantity to the
                    // default, zeroes taxes until pricing returns, and estimates the sale from the
                    // delivery's price string: 150 gallons at 3.20 gives "$480.00".
                    if (value)
                    {
                        TotalDollarAmountVisible = false;
                        GallonsBackground = Color.LimeGreen;
                        AmountBackground = _originalAmountBackground;
                        GallonsDeliverEnabled = true;
                        PriceDeliverEnabled = false;
                        // These setters re-enter while this toggle's field is already true, so
                        // they switch off without bouncing back on.
                        PriceToggled = false;
                        FillToggled = false;
                        GallonsToDeliver = GetDefaultSysGallons();
                        ApplicableTaxesAndFees = 0.ToString("C");
                        AmountOfSale = (double.Parse(GallonsToDeliver) * double.Parse(SelectedDelivery.price)).ToString("C");
                        // Not awaited. The setter carries on with the minimum checks while pricing
                        // runs, and pricing may rewrite AmountOfSale and Total afterwards.
                        UpdateOrderInfo();
                    }
                    // The field goes back to true, and the notification at the end of the setter
                    // makes the view show the toggle on again.
                    if (!value && !PriceToggled && !FillToggled)
                    {
                        value = !value;
                        _gallonsToggled = value;
                    }

                    // Minimum rule. With a below-minimum fee (ID not -1), a quantity under the
                    // minimum is allowed but charged the fee, and only a quantity under
                    // BelowMinQty is raised. With minimum 100, BelowMinQty 50 and fee $25: 75
                    // gallons stays at 75 with a $25 delivery charge, and 40 becomes 50 plus the
                    // fee. Without a fee, anything under the minimum is raised to the minimum.
                    if (GallonsToDeliver != "" && GallonsToDeliver != "FILL")
                    {
                        if (SelectedDelivery.InvItemDetails.BelowMinFeeToChargeID != -1)
                        {
                            if (double.Parse(GallonsToDeliver) < double.Parse(GetMinSysGallons()))
                            {

                                if (double.Parse(GallonsToDeliver) < SelectedDelivery.InvItemDetails.BelowMinQty)
                                {
                                    // The alert is not awaited, so the quantity is corrected at
                                    // once while the message is still on screen.
                                    App.Current.MainPage.DisplayAlert("Minimum Gallons", "The minimum gallons is " + SelectedDelivery.InvItemDetails.BelowMinQty + ".", "OK");
                                    GallonsToDeliver = SelectedDelivery.InvItemDetails.BelowMinQty.ToString();
                                }

                                DeliveryChargeVisible = true;
                                DeliveryCharge = SelectedDelivery.InvItemDetails.BelowMinFeeToCharge.ToString("C");
                            }
                            else
                            {
                                DeliveryChargeVisible = false;
                                DeliveryCharge = 0.ToString("C");
                            }
                        }
                        else
                        {
                            if (double.Parse(GallonsToDeliver) < double.Parse(GetMinSysGallons()))
                            {
                                App.Current.MainPage.DisplayAlert("Minimum Gallons", "The minimum gallons is " + GetMinSysGallons() + ".", "OK");
                                GallonsToDeliver = GetMinSysGallons();
                            }
                        }
                    }

                    // A concrete sale amount marks the order dirty so the next charge change
                    // reprices. In fill mode the totals show TBD and FILL instead.
                    if (AmountOfSale != "FILL" && AmountOfSale != "")
                        needToUpdate = true;
                    else if (AmountOfSale != "")
                    {
                        Total = "TBD";
                        ApplicableTaxesAndFees = "FILL";
                    }
                }
                catch (Exception ex)
                {
                    App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    IsBusy = false;
                    EmailService.SendErrorLog(ex.ToString());
                    var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }
                InvokePropertyChanged("GallonsToggled");
            }
        }

        private bool _priceToggled;
        /// <summary>
        /// Dollar-mode toggle, with the same radio-group behavior as GallonsToggled. Switching it
        /// on shows the dollar total and sign, resets gallons to the default, estimates the sale
        /// from the delivery price and reprices. Turning it off always hides the dollar total, even
        /// when the toggle bounces back on.
        /// </summary>
        public bool PriceToggled
        {
            get
            {
                return _priceToggled;
            }
            set
            {
                try
                {
                    if (_priceToggled == value)
                    {
                        return;
                    }
                    PriceEnabled = !value;
                    _priceToggled = value;
                    if (value)
                    {
                        GallonsBackground = _originalGallonsBackground;
                        AmountBackground = Color.LimeGreen;
                        TotalDollarAmountVisible = true;
                        GallonsDeliverEnabled = false;
                        PriceDeliverEnabled = true;
                        DollarSignVisible = true;
                        // Gallon mode is turned off before the quantity is reset, so that setter
                        // leaves early without running its own reset and pricing.
                        GallonsToggled = false;

                        GallonsToDeliver = GetDefaultSysGallons();
                        AmountOfSale = (double.Parse(GallonsToDeliver) * double.Parse(SelectedDelivery.price)).ToString("C");
                        ApplicableTaxesAndFees = 0.ToString("C");
                        // Fill is turned off after the amounts are set. Turning fill off doesn't
                        // write its markers, so the estimate computed above survives.
                        FillToggled = false;
                        UpdateOrderInfo();
                    }
                    if (!value)
                    {
                        TotalDollarAmountVisible = false;
                        if (!GallonsToggled && !FillToggled)
                        {
                            value = !value;
                            _priceToggled = value;
                        }
                    }

                    // Same minimum-and-fee rule as in GallonsToggled. It runs even when the toggle
                    // is being turned off, as long as a numeric quantity is present.
                    if (GallonsToDeliver != "" && GallonsToDeliver != "FILL")
                    {
                        if (SelectedDelivery.InvItemDetails.BelowMinFeeToChargeID != -1)
                        {
                            if (double.Parse(GallonsToDeliver) < double.Parse(GetMinSysGallons()))
                            {

                                if (double.Parse(GallonsToDeliver) < SelectedDelivery.InvItemDetails.BelowMinQty)
                                {
                                    App.Current.MainPage.DisplayAlert("Minimum Gallons", "The minimum gallons is " + SelectedDelivery.InvItemDetails.BelowMinQty + ".", "OK");
                                    GallonsToDeliver = SelectedDelivery.InvItemDetails.BelowMinQty.ToString();
                                }

                                DeliveryChargeVisible = true;
                                DeliveryCharge = SelectedDelivery.InvItemDetails.BelowMinFeeToCharge.ToString("C");
                            }
                            else
                            {
                                DeliveryChargeVisible = false;
                                DeliveryCharge = 0.ToString("C");
                            }
                        }
                        else
                        {
                            if (double.Parse(GallonsToDeliver) < double.Parse(GetMinSysGallons()))
                            {
                                App.Current.MainPage.DisplayAlert("Minimum Gallons", "The minimum gallons is " + GetMinSysGallons() + ".", "OK");
                                GallonsToDeliver = GetMinSysGallons();
                            }
                        }
                    }

                    if (AmountOfSale != "FILL" && AmountOfSale != "")
                        needToUpdate = true;
                    else if (AmountOfSale != "")
                    {
                        Total = "TBD";
                        ApplicableTaxesAndFees = "FILL";
                    }
                }
                catch (Exception ex)
                {
                    App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    IsBusy = false;
                    EmailService.SendErrorLog(ex.ToString());
                    var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }
                InvokePropertyChanged("PriceToggled");
            }
        }

        private bool _fillToggled = true;
        /// <summary>
        /// Starts true, so the screen opens in fill mode with the gallons and dollar boxes
        /// disabled. Switching fill on writes FILL into quantity, amount and taxes, clears the
        /// delivery charge, turns the other toggles off and reprices. No minimum check applies
        /// because there is no numeric quantity.
        /// </summary>
        public bool FillToggled
        {
            get
            {
                return _fillToggled;
            }
            set
            {
                try
                {
                    if (_fillToggled == value)
                    {
                        return;
                    }
                    FillEnabled = !value;

                    _fillToggled = value;
                    if (value)
                    {
                        TotalDollarAmountVisible = false;
                        GallonsBackground = _originalGallonsBackground;
                        AmountBackground = _originalAmountBackground;
                        GallonsDeliverEnabled = false;
                        PriceDeliverEnabled = false;
                        GallonsToDeliver = "FILL";
                        AmountOfSale = "FILL";
                        ApplicableTaxesAndFees = "FILL";
                        PriceToggled = false;
                        GallonsToggled = false;
                        DollarSignVisible = false;
                        DeliveryChargeVisible = false;
                        DeliveryCharge = 0.ToString("C");
                        UpdateOrderInfo();
                    }
                    // As with the other toggles, turning off the only active mode is reverted, and
                    // the final notification shows it on again.
                    if (!value && !GallonsToggled && !PriceToggled)
                    {
                        value = !value;
                        _fillToggled = value;
                    }
                }
                catch (Exception ex)
                {
                    App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    IsBusy = false;
                    EmailService.SendErrorLog(ex.ToString());
                    var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }
                InvokePropertyChanged("FillToggled");
            }
        }

        /// <summary>
        /// Text of system message 13, filled in by GetPolicy during the first login load.
        /// </summary>
        private string policy = "";
        private bool _tankFillVisible;
        /// <summary>
        /// UpdateOrderInfo decides this from hold status, tickets out, forecast type and setting 9.
        /// Fuel that can't be ordered online hides it as well.
        /// </summary>
        public bool TankFillVisible
        {
            get
            {
                return _tankFillVisible;
            }
            set
            {
                _tankFillVisible = value;
                InvokePropertyChanged("TankFillVisible");
            }
        }
        private string _tankFillSelectedValue;
        /// <summary>
        /// Choosing a tank-fill level is the step that opens the order form for the current
        /// delivery. It shows the instructions and the charge, discount and coupon sections, sets
        /// which quantity modes are offered, and picks the default mode. Switching a mode on runs
        /// pricing. Null selections, and any selection while unloaded is true, are dropped without
        /// storing or notifying.
        /// </summary>
        public string TankFillSelectedValue
        {
            get
            {
                return _tankFillSelectedValue;
            }
            set
            {
                try
                {
                    if (value != null && !unloaded)
                    {
                        InstructionsVisible = true;
                        // Null charge lists are replaced with empty ones on the delivery record
                        // itself, so later counts and loops don't fail.
                        if (SelectedDelivery.AdditionalCharges == null)
                            SelectedDelivery.AdditionalCharges = new List<AdditionalFuelChargesEntity>();
                        if (SelectedDelivery.FixedCharges == null)
                            SelectedDelivery.FixedCharges = new List<AdditionalFuelChargesEntity>();
                        if (SelectedDelivery.AdditionalCharges.Count() == 0 && SelectedDelivery.FixedCharges.Count() == 0)
                            AdditionalChargesVisible = false;
                        else
                            AdditionalChargesVisible = true;

                        if (tempVolList != null && tempVolList.Count() > 0)
                            VolumeDiscountVisible = true;
                        else
                            VolumeDiscountVisible = false;
                        TogglesVisible = true;
                        // The banner needs the first coupon to be unexpired, not yet redeemed and
                        // of type 1 or 2. Type 1 reads as money off, so 10 becomes "$10.00 Off
                        // This Order". Type 2 reads as "10 Gallons Off This Order".
                        if (_couponsList.Count > 0 && _couponsList[0].ExpirationDate > DateTime.Now && _couponsList[0].RedemptionDate == null && _couponsList[0].FIDzCouponType <= 2)
                        {
                            CouponName = _couponsList[0].Description;
                            if (_couponsList[0].FIDzCouponType == 1)
                                CouponDetails = _couponsList[0].Amount.ToString("C") + " Off This Order";
                            else
                                CouponDetails = _couponsList[0].Amount + " Gallons Off This Order";
                            CouponsVisible = true;
                        }
                        else
                        {
                            _coupon = new CustomerCouponEntity();
                        }
                    }
                    else
                    {
                        // This return leaves the try block before the notification at the end of
                        // the setter, so a rejected value raises no change either.
                        return;
                    }
                    _tankFillSelectedValue = value;
                    needToUpdate = true;
                    // With no per-item FuelOrdersAllowed, setting 21 decides: "1" offers all three
                    // modes, "2" hides dollars, "3" hides fill. Any other value leaves the flags
                    // as they were.
                    if (SelectedDelivery.InvItemDetails.FuelOrdersAllowed == null)
                    {
                        switch (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 21))
                        {
                            case "1":
                                FillVisible = true;
                                GallonsVisible = true;
                                PriceVisible = true;
                                break;
                            case "2":
                                FillVisible = true;
                                GallonsVisible = true;
                                PriceVisible = false;
                                break;
                            case "3":
                                FillVisible = false;
                                GallonsVisible = true;
                                PriceVisible = true;
                                break;
                        }
                    }
                    // Per-item FuelOrdersAllowed: 1 offers all modes, 2 and 5 hide dollars, 4
                    // hides gallons, and 3 and 6 hide fill; 5 hides fill too. Numbers outside 1 to
                    // 6 leave the flags unchanged.
                    if (SelectedDelivery.InvItemDetails.FuelOrdersAllowed != null)
                    {
                        switch(SelectedDelivery.InvItemDetails.FuelOrdersAllowed)
                        {
                            case 1:
                                FillVisible = true;
                                GallonsVisible = true;
                                PriceVisible = true;
                                break;
                            case 2:
                                GallonsVisible = true;
                                PriceVisible = false;
                                FillVisible = true;
                                break;
                            case 3:
                                GallonsVisible = true;
                                PriceVisible = true;
                                FillVisible = false;
                                break;
                            case 4:
                                GallonsVisible = false;
                                PriceVisible = true;
                                FillVisible = true;
                                break;
                            case 5:
                                GallonsVisible = true;
                                PriceVisible = false;
                                FillVisible = false;
                                break;
                            case 6:
                                GallonsVisible = true;
                                PriceVisible = true;
                                FillVisible = false;
                                break;
                        }
                    }

                    // For an automatic delivery with setting 10 set to "1", the order is locked to
                    // fill: only Fill is offered and the toggles disappear.
                    if (SelectedDelivery.ForecastType.ToUpper() == "AUTOMATIC")
                    {
                        if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 10) == "1")
                        {
                            FillToggled = true;
                            GallonsVisible = false;
                            PriceVisible = false;
                            FillVisible = true;
                            TogglesVisible = false;
                        }
                        else
                        {
                            // DefaultOrderType 0 uses setting 2's text (GALLONS, DOLLARS or FILL,
                            // in any case). 1 picks gallons, 2 dollars and 3 fill. Each of these
                            // assignments runs that toggle's setter, including its pricing call.
                            if(SelectedDelivery.InvItemDetails.DefaultOrderType != null)
                            {
                                switch(SelectedDelivery.InvItemDetails.DefaultOrderType)
                                {
                                    case 0:
                                        switch (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 2).ToUpper())
                                        {
                                            case "GALLONS":
                                                GallonsToggled = true;
                                                break;
                                            case "DOLLARS":
                                                PriceToggled = true;
                                                break;
                                            case "FILL":
                                                FillToggled = true;
                                                break;
                                        }
                                        break;
                                    case 1:
                                        GallonsToggled = true;
                                        break;
                                    case 2:
                                        PriceToggled = true;
                                        break;
                                    case 3:
                                        FillToggled = true;
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-automatic deliveries use the same DefaultOrderType mapping, but
                        // nothing locks them to fill. A null DefaultOrderType keeps the current
                        // mode.
                        if (SelectedDelivery.InvItemDetails.DefaultOrderType != null)
                        {
                            switch (SelectedDelivery.InvItemDetails.DefaultOrderType)
                            {
                                case 0:
                                    switch (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 2).ToUpper())
                                    {
                                        case "GALLONS":
                                            GallonsToggled = true;
                                            break;
                                        case "DOLLARS":
                                            PriceToggled = true;
                                            break;
                                        case "FILL":
                                            FillToggled = true;
                                            break;
                                    }
                                    break;
                                case 1:
                                    GallonsToggled = true;
                                    break;
                                case 2:
                                    PriceToggled = true;
                                    break;
                                case 3:
                                    FillToggled = true;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    IsBusy = false;
                    EmailService.SendErrorLog(ex.ToString());
                    var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }
                InvokePropertyChanged("TankFillSelectedValue");
            }
        }

        private List<string> _tankFillList;
        /// <summary>
        /// Tank-level choices. ReceiveMessageAsync first fills them from setting 27, and
        /// ChangeSelectedDelivery rebuilds them for each delivery, in descending order for
        /// percentages and for setting "2".
        /// </summary>
        public List<string> TankFillList
        {
            get
            {
                return _tankFillList;
            }
            set
            {
                _tankFillList = value;
                InvokePropertyChanged("TankFillList");
            }
        }

        private List<CustomerDeliveryStatusEntity> _deliveryList;
        public List<CustomerDeliveryStatusEntity> DeliveryList
        {
            get
            {
                return _deliveryList;
            }
            set
            {
                _deliveryList = value;
                InvokePropertyChanged("DeliveryList");
            }
        }

        /// <summary>
        /// Set by the first LoginModel message. Settings, the customer number and the billing ID
        /// are all read from it, including in every catch block, which looks up the current
        /// customer through CustBillingQuickLookupList and Index.
        /// </summary>
        public LoginModel _loginModel;

        private CustomerDeliveryStatusEntity _selectedDelivery;
        /// <summary>
        /// Plain store without change notification. ChangeSelectedDelivery writes the detailed
        /// record fetched from the model both through the backing field and through this setter.
        /// </summary>
        public CustomerDeliveryStatusEntity SelectedDelivery
        {
            get
            {
                return _selectedDelivery;
            }
            set
            {
                try
                {
                    _selectedDelivery = value;
                }
                catch (Exception ex)
                {
                    App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    IsBusy = false;
                    EmailService.SendErrorLog(ex.ToString());
                    var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }
            }
        }

        /// <summary>
        /// Reads the unit-of-measurement setting from the Ignite setting list and casts it to the
        /// nested enum. Gallons (0) shows the state list; any other value, Liters included, shows
        /// the province list.
        /// </summary>
        public void GetUnitOfMeasurement()
        {
            var unit = (UnitOfMeasurement)_loginModel.GetSystemSettingFromIgniteValue(_loginModel.SystemSettingFromIgnite, (int)SystemSettingsFromIgnite.UnitOfMeasurement);
            if(unit == UnitOfMeasurement.Gallons)
            {
                ProvinceListVisible = false;
                StateListVisible = true;
            }
            else
            {
                ProvinceListVisible = true;
                StateListVisible = false;
            }
        }

        /// <summary>
        /// Set by the "Unregister" string. After that, LoginModel messages and the Validate,
        /// Validate2 and Unregister strings are ignored, but "Entered" still disables the controls.
        /// </summary>
        private bool loaded;
        private int _unitOfMeasurement;

        /// <summary>
        /// Runs once per instance, on the first LoginModel message. It stores the login, shows a
        /// red busy indicator, loads unit, system message 82 and deliveries, then the policy and
        /// the tank choices. It clears the busy indicator before setting TBD visibility and loading
        /// coupons last. Later LoginModel messages do nothing while loaded stays false? No: they
        /// reload everything again, because only the Unregister string sets loaded.
        /// </summary>
        public async void ReceiveMessageAsync(LoginModel action)
        {
            try
            {
                if (!loaded)
                {
                    _loginModel = action;


                    IsBusy = true;
                    ActivityColor = Color.Red;
                    GetUnitOfMeasurement();
                    UpdateSystemMessage(_loginModel, 82);
                    var temp = await _model.GetDeliveryStatuses();
                    // Walking backwards keeps the indexes not yet visited valid as entries are
                    // removed. Deliveries without item details, or whose AllowToOrderOnline is
                    // false, are dropped.
                    for (int i = temp.Count() - 1; i >= 0; i--)
                    {
                        if (temp[i].InvItemDetails == null)
                            temp.Remove(temp[i]);
                        else if (!temp[i].InvItemDetails.AllowToOrderOnline.Value)
                        {
                            temp.Remove(temp[i]);
                        }
                    }
                    DeliveryList = temp;
                    await GetPolicy();
                    // Setting 27 "0" gives fractions 1/8 to 5/8 and "1" gives 10% to 70%, both
                    // ascending. Other values leave TankFillList as it was until
                    // ChangeSelectedDelivery builds it.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 27) == "0")
                    {
                        var tempList1 = new List<string>();
                        tempList1.Add("1/8");
                        tempList1.Add("1/4");
                        tempList1.Add("3/8");
                        tempList1.Add("1/2");
                        tempList1.Add("5/8");

                        TankFillList = tempList1;
                    }
                    else if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 27) == "1")
                    {
                        var tempList1 = new List<string>();
                        tempList1.Add("10%");
                        tempList1.Add("20%");
                        tempList1.Add("30%");
                        tempList1.Add("40%");
                        tempList1.Add("50%");
                        tempList1.Add("60%");
                        tempList1.Add("70%");

                        TankFillList = tempList1;
                    }

                    IsBusy = false;
                    ActivityColor = Color.LightGreen;
                    // Payment method NONE is the only one that shows the TBD elements.
                    if (_loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.NONE)
                        TBDVisible = true;
                    else
                        TBDVisible = false;
                    if (DeliveryList.Count == 1)
                        SelectedDeliveryIndex = 1;

                    // Coupons load after the busy indicator clears. TankFillSelectedValue reads
                    // the first one when a tank level is picked.
                    _couponsList = await _model.GetCustomerCoupons(_loginModel.CustBillingQuickLookupList[_loginModel.Index].PIDCustBilling);
                }
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                IsBusy = false;
                await EmailService.SendErrorLog(ex.ToString());
                var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Declared async but awaits nothing, so it finishes before returning. It copies system
        /// message 13's text into policy, and a failure goes through the shared error handling.
        /// </summary>
        public async System.Threading.Tasks.Task GetPolicy()
        {
            try
            {
                SystemMessageEntity temp = _model.GetSystemMessage(_loginModel, 13);
                policy = temp.Message;
            }
            catch (Exception ex)
            {
                App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                IsBusy = false;
                EmailService.SendErrorLog(ex.ToString());
                var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Handles the string commands. "Validate" follows a typed dollar amount, "Validate2" a
        /// typed gallon count, "Unregister" sets loaded, and "Entered" disables the controls while
        /// typing. Both validate paths apply the minimum and maximum rules, reprice, and then
        /// enable the controls again.
        /// </summary>
        public async System.Threading.Tasks.Task ReceiveMessage(string action)
        {
            try
            {
                if (action == "Validate" && !loaded)
                {
                    if (AmountOfSale != "FILL")
                    {
                        // Unparseable text becomes $0.00. Gallons are the amount divided by the
                        // price, rounded with Math.Round's default banker's rounding: $500.00 at
                        // $3.250 is 153.85, which gives 154, and an exact x.5 goes to the even
                        // neighbor.
                        double money = 0;
                        if (double.TryParse(AmountOfSale, NumberStyles.Currency, CultureInfo.CurrentCulture, out money))
                            AmountOfSale = Convert.ToDecimal(money).ToString("C");
                        else
                            AmountOfSale = "$0.00";
                        // A negative price can't give a quantity, so the default gallons are used
                        // instead.
                        if (double.Parse(PricePerGallon, NumberStyles.Currency) < 0)
                            GallonsToDeliver = GetDefaultSysGallons();
                        else
                            GallonsToDeliver = Math.Round(double.Parse(AmountOfSale, NumberStyles.Currency) / double.Parse(PricePerGallon, NumberStyles.Currency)).ToString();
                    }
                    else
                    {
                        AmountOfSale = "FILL";
                        GallonsToDeliver = "FILL";
                    }

                    // Same minimum-and-fee rule as the toggles, applied to the quantity derived
                    // from the typed amount.
                    if (SelectedDelivery.InvItemDetails.BelowMinFeeToChargeID != -1)
                    {
                        if (double.Parse(GallonsToDeliver) < double.Parse(GetMinSysGallons()))
                        {

                            if (double.Parse(GallonsToDeliver) < SelectedDelivery.InvItemDetails.BelowMinQty)
                            {
                                App.Current.MainPage.DisplayAlert("Minimum Gallons", "The minimum gallons is " + SelectedDelivery.InvItemDetails.BelowMinQty + ".", "OK");
                                GallonsToDeliver = SelectedDelivery.InvItemDetails.BelowMinQty.ToString();
                            }
                            DeliveryChargeVisible = true;
                            DeliveryCharge = SelectedDelivery.InvItemDetails.BelowMinFeeToCharge.ToString("C");
                        }
                        else
                        {
                            DeliveryChargeVisible = false;
                            DeliveryCharge = 0.ToString("C");
                        }
                    }
                    else
                    {
                        if (double.Parse(GallonsToDeliver) < double.Parse(GetMinSysGallons()))
                        {
                            App.Current.MainPage.DisplayAlert("Minimum Gallons", "The minimum gallons is " + GetMinSysGallons() + ".", "OK");
                            GallonsToDeliver = GetMinSysGallons();
                        }
                    }

                    // Maximum rule. When setting 106 is "1", the cap is the item's UsableSize.
                    // Otherwise it is the smaller of MaxQuantity and TankSize from
                    // GetMaxSysGallons: 400 ordered with MaxQuantity 300 and TankSize 275 is
                    // capped at 275.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 106) == "1")
                    {
                        if (double.Parse(GallonsToDeliver) > SelectedDelivery.InvItemDetails.UsableSize)
                        {
                            App.Current.MainPage.DisplayAlert("Max Gallons", "The max gallons is " + SelectedDelivery.InvItemDetails.UsableSize + ".", "OK");
                            GallonsToDeliver = SelectedDelivery.InvItemDetails.UsableSize.ToString();
                        }
                    }
                    else
                    {
                        if (double.Parse(GallonsToDeliver) > double.Parse(GetMaxSysGallons()))
                        {
                            App.Current.MainPage.DisplayAlert("Max Gallons", "The max gallons is " + GetMaxSysGallons() + ".", "OK");
                            GallonsToDeliver = GetMaxSysGallons();
                        }
                    }

                    if (AmountOfSale != "FILL" && AmountOfSale != "")
                        needToUpdate = true;
                    else if (AmountOfSale != "")
                    {
                        Total = "TBD";
                        ApplicableTaxesAndFees = "FILL";
                    }

                    // Pricing recomputes AmountOfSale from the corrected gallons and the returned
                    // price, so the dollar figure follows any clamping done above.
                    await UpdateOrderInfo();
                    ControlsEnabled = true;
                }
                else if (action == "Validate2" && !loaded)
                {
                    // Typed gallons set the sale amount at the displayed price: 150 × $3.250 gives
                    // "$487.50". The min and max checks below then adjust the gallons, and pricing
                    // recomputes the amount.
                    AmountOfSale = (decimal.Parse(GallonsToDeliver) * decimal.Parse(PricePerGallon, NumberStyles.Currency)).ToString("C");

                    if (SelectedDelivery.InvItemDetails.BelowMinFeeToChargeID != -1)
                    {
                        if (double.Parse(GallonsToDeliver) < double.Parse(GetMinSysGallons()))
                        {

                            if (double.Parse(GallonsToDeliver) < SelectedDelivery.InvItemDetails.BelowMinQty)
                            {
                                App.Current.MainPage.DisplayAlert("Minimum Gallons", "The minimum gallons is " + SelectedDelivery.InvItemDetails.BelowMinQty + ".", "OK");
                                GallonsToDeliver = SelectedDelivery.InvItemDetails.BelowMinQty.ToString();
                            }

                            DeliveryChargeVisible = true;
                            DeliveryCharge = SelectedDelivery.InvItemDetails.BelowMinFeeToCharge.ToString("C");
                        }
                        else
                        {
                            DeliveryChargeVisible = false;
                            DeliveryCharge = 0.ToString("C");
                        }
                    }
                    else
                    {
                        if (double.Parse(GallonsToDeliver) < double.Parse(GetMinSysGallons()))
                        {
                            App.Current.MainPage.DisplayAlert("Minimum Gallons", "The minimum gallons is " + GetMinSysGallons() + ".", "OK");
                            GallonsToDeliver = GetMinSysGallons();
                        }
                    }

                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 106) == "1")
                    {
                        if (double.Parse(GallonsToDeliver) > SelectedDelivery.InvItemDetails.UsableSize)
                        {
                            App.Current.MainPage.DisplayAlert("Max Gallons", "The max gallons is " + SelectedDelivery.InvItemDetails.UsableSize.ToString() + ".", "OK");
                            GallonsToDeliver = SelectedDelivery.InvItemDetails.UsableSize.ToString();
                        }
                    }
                    else
                    {
                        if (double.Parse(GallonsToDeliver) > double.Parse(GetMaxSysGallons()))
                        {
                            App.Current.MainPage.DisplayAlert("Max Gallons", "The max gallons is " + GetMaxSysGallons() + ".", "OK");
                            GallonsToDeliver = GetMaxSysGallons();
                        }
                    }

                    if (AmountOfSale != "FILL" && AmountOfSale != "")
                        needToUpdate = true;
                    else if (AmountOfSale != "")
                    {
                        Total = "TBD";
                        ApplicableTaxesAndFees = "FILL";
                    }

                    await UpdateOrderInfo();
                    ControlsEnabled = true;
                }
                else if (action == "Unregister" && !loaded)
                {
                    // This only stops further Validate and login handling. The messenger
                    // registrations are removed by the Unregister method.
                    loaded = true;
                }
                else if (action == "Entered")
                {
                    // Sent while the user is typing. The validate branches, or a failure, turn the
                    // controls back on.
                    ControlsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                IsBusy = false;
                ControlsEnabled = true;
                EmailService.SendErrorLog(ex.ToString());
                var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Removes the LoginModel and string registrations for this instance. The int registration
        /// made in the constructor is left in place.
        /// </summary>
        public void Unregister()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<LoginModel>(this);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<string>(this);
        }

        /// <summary>
        /// Synchronous entry point to ApplyPromoAsync. That method is async void, so this call
        /// returns at its first await and nothing is reported back to the caller.
        /// </summary>
        public void ApplyPromo()
        {
            ApplyPromoAsync();
        }

        /// <summary>
        /// Picks a coupon and posts its discount row. The scan considers unexpired coupons with
        /// status 1. The first type-1 coupon takes couponTotal, clears the per-gallon amount and
        /// stops. Any other type sets couponPerTotal, flags the coupon and keeps scanning, so a
        /// later match replaces it. Then a row goes to the view and promosList, the promo sums are
        /// shown, the order is repriced and the banner is hidden.
        /// </summary>
        public async void ApplyCouponAsync()
        {
            IsBusy = true;
            decimal total = 0;
            decimal totalPerGallon = 0;
            foreach (CustomerCouponEntity temp1 in _couponsList)
            {
                if (temp1.ExpirationDate > DateTime.Now && temp1.FIDzCouponStatus == 1)
                {
                    if (temp1.FIDzCouponType == 1)
                    {
                        // A dollar coupon stops the scan here, so earlier per-gallon matches are
                        // replaced by it.
                        couponTotal = temp1.Amount;
                        couponPerTotal = 0m;
                        _coupon = temp1;
                        break;
                    }
                    couponPerTotal = temp1.Amount;
                    _coupon = temp1;
                    _coupon.applyFlag = true;
                }
            }
            // The message format depends on the type of the coupon chosen above. Message format:
            // description, then a comma, a negative amount, a comma, and the row number.
            if (_coupon.FIDzCouponType == 1)
            {
                // Row number = flat promos + per-gallon promos + 1: with two flat and one
                // per-gallon promo the coupon is row 4. The same text goes to the view and to
                // promosList.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, OrderFuelView>( _coupon.Description + "(Coupon),-" + couponTotal.ToString("C") + "," + (promos.Keys.Count + 1 + promosPerGallon.Keys.Count));
                promosList.Add(_coupon.Description + "(Coupon),-" + couponTotal.ToString("C") + "," + (promos.Keys.Count + 1 + promosPerGallon.Keys.Count));
            }
            else
            {
                // The per-gallon amount uses plain ToString, not currency format, so an amount of
                // 10 posts "-10".
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, OrderFuelView>(_coupon.Description + "(Coupon - amount discounted per gallon),-" + couponPerTotal.ToString() + "," + (promos.Keys.Count + 1 + promosPerGallon.Keys.Count));
                promosList.Add(_coupon.Description + "(Coupon - amount discounted per gallon),-" + couponPerTotal.ToString() + "," + (promos.Keys.Count + 1 + promosPerGallon.Keys.Count));
            }
            // Only promo amounts are summed here, so the discount labels show promos alone; the
            // coupon reaches the totals through couponTotal and couponPerTotal in UpdateOrderInfo.
            foreach (var key in promos.Keys)
            {
                total += promos[key].Value;
            }
            foreach (var key in promosPerGallon.Keys)
            {
                totalPerGallon += promosPerGallon[key].Value;
            }
            if (total > 0)
            {
                DiscountVisible = true;
                DiscountTotal = total.ToString("C");
            }
            if (totalPerGallon > 0)
            {
                DiscountPerVisible = true;
                DiscountPerTotal = totalPerGallon.ToString("C");
            }
            // Set just before its own check, so the coupon always reprices the order.
            needToUpdate = true;
            if (needToUpdate)
                await UpdateOrderInfo();
            CouponsVisible = false;
        }

        /// <summary>
        /// Looks up the entered promo code and posts one discount row per returned detail, then
        /// updates the promo sums and reprices. A code that is already applied, of either kind,
        /// returns at once, so tapping again can't double the discount.
        /// </summary>
        public async void ApplyPromoAsync()
        {
            IsBusy = true;
            decimal totalPromo = 0;
            decimal totalPerGallonPromo = 0;
            if (promos.Keys.Contains(PromoCode))
            {
                IsBusy = false;
                return;
            }
            if (promosPerGallon.Keys.Contains(PromoCode))
            {
                IsBusy = false;
                return;
            }
            // The lookup quantity is the default quantity in fill mode, otherwise the typed
            // gallons, which int.Parse requires to be whole. An empty code skips the lookup, so
            // the list stays empty and the invalid-code alert appears.
            List<CustomerPromoCodeDetailsEntity> tempList = new List<CustomerPromoCodeDetailsEntity>();
            if (GallonsToDeliver == "FILL")
            {
                if (PromoCode != "")
                    tempList = await _model.GetPromoDetails(PromoCode, _selectedDelivery.InvItemDetails.PIDInventoryItem, int.Parse(GetDefaultSysGallons().ToString()), _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
            }
            else
            {
                if (PromoCode != "")
                    tempList = await _model.GetPromoDetails(PromoCode, _selectedDelivery.InvItemDetails.PIDInventoryItem, int.Parse(GallonsToDeliver), _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
            }

            // The alert is not awaited. Processing continues with the empty list, so the sums are
            // rebuilt and the order is repriced anyway.
            if (tempList.Count == 0)
            {
                App.Current.MainPage.DisplayAlert("Invalid Promo Code", "This was not a recognized promo code.", "OK");
            }

            foreach (CustomerPromoCodeDetailsEntity temp in tempList)
            {
                // These three fields are overwritten for every row, so the payment model gets the
                // last row's values.
                promoInvId = temp.ProductType;
                promoName = temp.promoName;
                promoType = temp.promoType.Value;
                // Type 1 is a flat amount, added to promos if the code is new. Its row number is
                // the count of both kinds, plus 1 when a dollar coupon already holds a row: a
                // first promo is row 1 without a coupon and row 2 with one.
                if (temp.promoType == 1)
                {
                    if (!promos.Keys.Contains(temp.promoCode))
                    {
                        promos.Add(temp.promoCode, temp.promoAmt);
                    }

                    if (couponTotal > 0)
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, OrderFuelView>(temp.promoCode + ",-" + temp.promoAmt.Value.ToString("C") + "," + (promos.Keys.Count + promosPerGallon.Keys.Count + 1));
                        // The promosList entry adds ";" and the promo inventory type after the
                        // code. The message sent to the view leaves that part out.
                        promosList.Add(temp.promoCode + ";" + temp.promoInventoryType + ",-" + temp.promoAmt.Value.ToString("C") + "," + (promos.Keys.Count + promosPerGallon.Keys.Count + 1));
                        promosSend += temp.promoID.ToString() + "|" + temp.promoAmt.ToString() + ",";
                    }
                    else
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, OrderFuelView>(temp.promoCode + ",-" + temp.promoAmt.Value.ToString("C") + "," + (promos.Keys.Count + promosPerGallon.Keys.Count));
                        promosList.Add(temp.promoCode + ";" + temp.promoInventoryType + ",-" + temp.promoAmt.Value.ToString("C") + "," + (promos.Keys.Count + promosPerGallon.Keys.Count));
                        promosSend += temp.promoID.ToString() + "|" + temp.promoAmt.ToString() + ",";
                    }
                }
                else if (temp.promoType == 2 && !promosPerGallon.Keys.Contains(temp.promoCode))
                {
                    promosPerGallon.Add(temp.promoCode, temp.promoAmt);
                    if (couponTotal > 0)
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, OrderFuelView>(temp.promoCode + "(amount discounted per gallon),-" + temp.promoAmt.Value.ToString("C") + "," + (promosPerGallon.Keys.Count + 1 + promos.Keys.Count));
                        promosList.Add(temp.promoCode + "(amount discounted per gallon);" + temp.promoInventoryType + ",-" + temp.promoAmt.Value.ToString("C") + "," + (promosPerGallon.Keys.Count + 1 + promos.Keys.Count));
                        promosSend += temp.promoID.ToString() + "|" + temp.promoAmt.ToString() + ",";
                    }
                    else
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, OrderFuelView>(temp.promoCode + "(amount discounted per gallon),-" + temp.promoAmt.Value.ToString("C") + "," + (promosPerGallon.Keys.Count + promos.Keys.Count));
                        promosList.Add(temp.promoCode + "(amount discounted per gallon);" + temp.promoInventoryType + ",-" + temp.promoAmt.Value.ToString("C") + "," + (promosPerGallon.Keys.Count + promos.Keys.Count));
                        promosSend += temp.promoID.ToString() + "|" + temp.promoAmt.ToString() + ",";
                    }
                }
            }
            // Sums are rebuilt from both dictionaries, so the labels cover every promo applied so
            // far, not just this code.
            foreach (var key in promos.Keys)
            {
                totalPromo += promos[key].Value;
            }
            foreach (var key in promosPerGallon.Keys)
            {
                totalPerGallonPromo += promosPerGallon[key].Value;
            }
            if (totalPromo > 0)
            {
                DiscountVisible = true;
                DiscountTotal = (totalPromo).ToString("C");
            }
            if (totalPerGallonPromo > 0)
            {
                DiscountPerVisible = true;
                DiscountPerTotal = (totalPerGallonPromo).ToString("C");
            }
            needToUpdate = true;

            if (needToUpdate)
                await UpdateOrderInfo();
        }

        /// <summary>
        /// Reprices, checks the phone number, opens the payment page, then fills an
        /// OrderFuelPaymentModel from the current state and sends it together with the LoginModel.
        /// Pricing runs first so _realTotal and _realTaxes match what is shown.
        /// </summary>
        public async void ContinueOrder()
        {

            await UpdateOrderInfo();

            // A typed number must have at least 10 characters: a 7-character entry is rejected. An
            // empty one passes this check.
            if (PhoneNumber != "" && PhoneNumber.Length < 10)
            {
                await App.Current.MainPage.DisplayAlert("Incomplete Phone Number", "Please enter your 10 digit phone number.", "OK");
                return;
            }
            // When setting 1 is "1", the phone number is required, so an empty value is rejected
            // too.
            if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 1) == "1" && PhoneNumber.Length < 10)
            {
                await App.Current.MainPage.DisplayAlert("Incomplete Phone Number", "Please enter your 10 digit phone number.", "OK");
                return;
            }

            // The messages at the end target OrderFuelPaymentViewModel by type and reach only
            // instances registered at that moment. The page is created here, before they are sent.
            await App.Current.MainPage.Navigation.PushAsync(new OrderFuelPaymentView());
            var orderFuelPaymentModel = new OrderFuelPaymentModel();

            orderFuelPaymentModel.RealTotal = _realTotal;
            orderFuelPaymentModel.RealTaxes = _realTaxes;


            orderFuelPaymentModel.AdditionalCharges = AdditionalCharges;
            orderFuelPaymentModel.FuelType = FuelType;
            orderFuelPaymentModel.GallonsToDeliver = GallonsToDeliver;
            orderFuelPaymentModel.AmountOfSale = AmountOfSale;
            orderFuelPaymentModel.PricePerGallon = PricePerGallon;
            orderFuelPaymentModel.ApplicableTaxesAndFees = ApplicableTaxesAndFees;
            orderFuelPaymentModel.DeliveryCharge = DeliveryCharge;
            orderFuelPaymentModel.BelowMinFeeDescription = SelectedDelivery.InvItemDetails.BelowMinFeeDescription;
            orderFuelPaymentModel.BelowMinFeeID = SelectedDelivery.InvItemDetails.BelowMinFeeToChargeID;
            orderFuelPaymentModel.FIDCustFuel = SelectedDelivery.custfuelID;
            orderFuelPaymentModel.HowFullIsTank = TankFillSelectedValue;
            orderFuelPaymentModel.Note = PaymentNotes;
            orderFuelPaymentModel.PhoneNumber = PhoneNumber;
            orderFuelPaymentModel.TotalFull = totalFull;
            orderFuelPaymentModel.DateScheduled = DateScheduled;
            // The payment page gets FILL in place of TBD. TotalInitial below is then 0, and the
            // line item's quantity falls back to UsableSize.
            if (Total == "TBD")
                orderFuelPaymentModel.Total = "FILL";
            else
                orderFuelPaymentModel.Total = Total;
            // The location string must have at least eight "|" fields. For "A|B|C|D|E|F|G|H" the
            // name is "B A", the address "C D E" and the location "F, G H".
            var locationInfo = SelectedDelivery.ParseLocationString.Split('|');
            orderFuelPaymentModel.LocationLocation = locationInfo[5] + ", " + locationInfo[6] + " " + locationInfo[7];
            orderFuelPaymentModel.NameLocation = locationInfo[1] + " " + locationInfo[0];
            orderFuelPaymentModel.AddressLocation = locationInfo[2] + " " + locationInfo[3] + " " + locationInfo[4];
            orderFuelPaymentModel.PromosList = promosList;
            orderFuelPaymentModel.PromosSend = promosSend;
            orderFuelPaymentModel.PromoInvId = promoInvId;
            orderFuelPaymentModel.PromoName = promoName;
            orderFuelPaymentModel.PromoType = promoType;
            if (Total != "TBD")
                orderFuelPaymentModel.TotalInitial = decimal.Parse(Total, NumberStyles.Currency);
            else
                orderFuelPaymentModel.TotalInitial = 0;
            orderFuelPaymentModel.UsableSize = SelectedDelivery.InvItemDetails.UsableSize;
            // Promo sums are recomputed here. The payment model gets the flat and per-gallon
            // totals separately from the coupon amount and coupon object.
            decimal totalPromoPerGallon = 0;
            decimal totalPromo = 0;
            foreach (var key in promos.Keys)
            {
                totalPromo += promos[key].Value;
            }
            foreach (var key in promosPerGallon.Keys)
            {
                totalPromoPerGallon += promosPerGallon[key].Value;
            }
            orderFuelPaymentModel.TotalPromoPer = totalPromoPerGallon;
            orderFuelPaymentModel.TotalPromo = totalPromo;
            orderFuelPaymentModel.AdditionalChargeList = AdditionalChargeList;
            orderFuelPaymentModel.CouponTotal = couponTotal;
            orderFuelPaymentModel.Coupon = _coupon;
            // A single line item: the typed gallons, or UsableSize for a fill. The unit cost is
            // parsed back from the displayed three-decimal price, and tax and total come from the
            // last pricing call.
            orderFuelPaymentModel.LineItemDetails.Add(new LineItemDetail()
            {
                ItemDescription = SelectedDelivery.fuelName,
                ProductCode = SelectedDelivery.custfuelID.ToString(),
                Quantity = orderFuelPaymentModel.Total != "FILL" ? int.Parse(GallonsToDeliver) : orderFuelPaymentModel.UsableSize,
                UnitCost = decimal.Parse(PricePerGallon, NumberStyles.Currency),
                TaxAmount = _realTaxes,
                LineItemTotal = _realTotal
            });
            // The order model is sent before the login model. Both go only to
            // OrderFuelPaymentViewModel recipients.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<OrderFuelPaymentModel, OrderFuelPaymentViewModel>(orderFuelPaymentModel);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<LoginModel, OrderFuelPaymentViewModel>(_loginModel);
        }

        /// <summary>
        /// Prices the current order through the model and updates everything shown. It sums the
        /// promos, sends the quantity and discounts, then rewrites the price, amount, taxes and
        /// total for the active mode. It then sets the tank-fill and ticket visibility, the
        /// delivery date and the info lines, writes the fill markers again, and fetches the volume
        /// discounts last.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateOrderInfo()
        {
            var howFar = 0;
            try
            {
                decimal promoPerGallon = 0;
                decimal promoTotal = 0;
                foreach (var key in promosPerGallon.Keys)
                {
                    promoPerGallon += promosPerGallon[key].Value;
                }
                foreach (var key in promos.Keys)
                {
                    promoTotal += promos[key].Value;
                }
                // The discount labels are refreshed from the dictionaries before pricing, so they
                // match the values sent below.
                if (promoTotal > 0)
                {
                    DiscountVisible = true;
                    DiscountTotal = promoTotal.ToString("C");
                }
                if (promoPerGallon > 0)
                {
                    DiscountPerVisible = true;
                    DiscountPerTotal = promoPerGallon.ToString("C");
                }
                // The flat amount goes to pricing as a negative number that includes the dollar
                // coupon: a $10 promo plus a $5 coupon is sent as -15.
                promoTotal = (promoTotal + couponTotal) * -1;
                // Cleared before the awaits, so edits made while pricing runs can mark the order
                // dirty again.
                needToUpdate = false;
                TicketPrintedVisible = false;
                IsBusy = true;
                ActivityColor = Color.Red;
                FuelOrderPriceCalcEntity temp;

                // Fill mode prices the usable size, meaning the item's own value or setting 25
                // when that is 0, minus any gallon coupon: usable 200 with 10 off is priced as
                // 190.
                if (GallonsToDeliver == "FILL")
                {
                    temp = await _model.UpdateFuelInfo(SelectedDelivery.custfuelID, decimal.Parse(GetUsableSize()) - couponPerTotal, _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum, promoPerGallon, 0, 0, promoTotal);
                }
                else
                {
                    temp = await _model.UpdateFuelInfo(SelectedDelivery.custfuelID, decimal.Parse(GallonsToDeliver) - couponPerTotal, _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum, promoPerGallon, 0, 0, promoTotal);
                }
                totalFull = temp.FullPricePerGallon;
                _realTaxes = temp.TaxTotal;
                _realTotal = temp.SubTotal;


                howFar = 1;
                // If the displayed price equals the returned price in the same format, the figures
                // are rebuilt straight from this result. Total is tax + subtotal + additional
                // charges: 24 + 480 + 15 gives $519.00. The delivery charge is not added here.
                if (PricePerGallon == String.Format("${0:#,0.000}", temp.PricePerGallon) && GallonsToDeliver != "FILL" && GallonsToDeliver != "")
                {
                    AmountOfSale = (decimal.Parse(GallonsToDeliver) * (temp.PricePerGallon)).ToString("C");
                    PricePerGallon = String.Format("${0:#,0.000}", temp.PricePerGallon);
                    Total = (temp.TaxTotal + temp.SubTotal + decimal.Parse(AdditionalCharges, NumberStyles.Currency)).ToString("C");
                    ApplicableTaxesAndFees = (temp.TaxTotal).ToString("C");
                }
                else
                {
                    // When the price moved in dollar mode, a second pricing call passes
                    // couponTotal as its sixth argument and uses the gallons without subtracting
                    // couponPerTotal. Its result replaces the first one for everything below.
                    if (PriceToggled)
                    {

                        if (AmountOfSale != "FILL")
                        {
                            temp = await _model.UpdateFuelInfo(SelectedDelivery.custfuelID, decimal.Parse(GallonsToDeliver), _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum, promoPerGallon, 0, couponTotal, promoTotal);
                            AmountOfSale = (temp.PricePerGallon * decimal.Parse(GallonsToDeliver)).ToString("C");
                            PricePerGallon = String.Format("${0:#,0.000}", temp.PricePerGallon);

                            Total = (temp.TaxTotal + temp.SubTotal + decimal.Parse(AdditionalCharges, NumberStyles.Currency)).ToString("C");
                            ApplicableTaxesAndFees = (temp.TaxTotal).ToString("C");

                        }
                        else
                        {
                            // A fill amount in dollar mode leaves early and skips the visibility,
                            // info-line and volume-discount updates.
                            return;
                        }
                    }
                    else
                    {
                        // In gallon mode with a numeric quantity, the amount, price, total and
                        // taxes come from the first result. In fill mode the FILL and TBD markers
                        // stay.
                        if (GallonsToDeliver != "FILL" && GallonsToDeliver != "")
                        {
                            AmountOfSale = (temp.PricePerGallon * decimal.Parse(GallonsToDeliver)).ToString("C");
                            PricePerGallon = String.Format("${0:#,0.000}", temp.PricePerGallon);
                            Total = (temp.TaxTotal + temp.SubTotal + decimal.Parse(AdditionalCharges, NumberStyles.Currency)).ToString("C");
                            ApplicableTaxesAndFees = (temp.TaxTotal).ToString("C");
                        }

                    }
                }
                howFar = 2;
                // The price label is set from the final result on every path that reaches here.
                PricePerGallon = String.Format("${0:#,0.000}", temp.PricePerGallon);
                ticketsOut = temp.tmpTicketsOut;
                onHold = temp.onHold;

                // Hold hides the tank-fill picker. Otherwise, tickets out hide it and show the
                // ticket-printed notice. With neither, the picker is shown.
                if (onHold)
                {
                    TankFillVisible = false;
                }
                else
                {
                    if (ticketsOut > 0)
                    {
                        TankFillVisible = false;
                        TicketPrintedVisible = true;
                    }
                    else
                    {
                        TankFillVisible = true;
                    }
                }
                // An automatic delivery with no tickets out that isn't on hold shows the picker
                // only when setting 9 is "1". This overrides the choice made above.
                if (SelectedDelivery.ForecastType.ToUpper() == "AUTOMATIC" && ticketsOut == 0 && !onHold)
                {
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 9) == "1")
                    {
                        TankFillVisible = true;
                    }
                    else
                    {
                        TankFillVisible = false;
                    }
                }

                DateScheduled = temp.DeliveryDate;

                // A blank info line is hidden. Otherwise its text goes through RemoveHTML and is
                // trimmed. An empty line keeps its previous text but stays hidden.
                if (string.IsNullOrWhiteSpace(temp.lblOrderOilInfoLine1))
                {
                    lblOrderOilInfoLineVisible1 = false;
                }
                else
                {
                    lblOrderOilInfoLineVisible1 = true;
                    lblOrderOilInfoLine1 = RemoveHTML(temp.lblOrderOilInfoLine1.ToString()).Trim();
                }
                // The nullable comparison matches only an explicit false; a null
                // AllowToOrderOnline leaves the line from pricing.
                if (SelectedDelivery.InvItemDetails.AllowToOrderOnline == false)
                {
                    lblOrderOilInfoLine1 = "This fuel can not be ordered online. Please call our office.";
                    lblOrderOilInfoLineVisible1 = true;
                    TankFillVisible = false;
                }
                // Automatic deliveries with setting 9 at "0" get the same call-the-office line,
                // and the picker is hidden.
                if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 9) == "0" && SelectedDelivery.ForecastType.ToUpper() == "AUTOMATIC")
                {
                    lblOrderOilInfoLineVisible1 = true;
                    lblOrderOilInfoLine1 = "This fuel can not be ordered online. Please call our office.";
                    TankFillVisible = false;
                }

                if (string.IsNullOrWhiteSpace(temp.lblOrderOilInfoLine1_a))
                {
                    lblOrderOilInfoLineVisible1_a = false;
                }
                else
                {
                    lblOrderOilInfoLineVisible1_a = true;
                    lblOrderOilInfoLine1_a = RemoveHTML(temp.lblOrderOilInfoLine1_a.ToString()).Trim();
                }

                if (string.IsNullOrWhiteSpace(temp.lblOrderOilInfoLine1_b))
                {
                    lblOrderOilInfoLineVisible1_b = false;
                }
                else
                {
                    lblOrderOilInfoLineVisible1_b = true;
                    lblOrderOilInfoLine1_b = RemoveHTML(temp.lblOrderOilInfoLine1_b.ToString()).Trim();
                }

                if (string.IsNullOrWhiteSpace(temp.lblOrderOilInfoLine1_c))
                {
                    lblOrderOilInfoLineVisible1_c = false;
                }
                else
                {
                    lblOrderOilInfoLineVisible1_c = true;
                    lblOrderOilInfoLine1_c = RemoveHTML(temp.lblOrderOilInfoLine1_c.ToString()).Trim();
                }

                if (string.IsNullOrWhiteSpace(temp.lblOrderOilInfoLine2))
                {
                    lblOrderOilInfoLineVisible2 = false;
                }
                else
                {
                    lblOrderOilInfoLineVisible2 = true;
                    lblOrderOilInfoLine2 = RemoveHTML(temp.lblOrderOilInfoLine2.ToString()).Trim();
                }

                if (string.IsNullOrWhiteSpace(temp.lblOrderOilInfoLine3))
                {
                    lblOrderOilInfoLineVisible3 = false;
                }

                if (string.IsNullOrWhiteSpace(temp.lblOrderOilInfoLine4))
                {
                    lblOrderOilInfoLineVisible4 = false;
                }

                if (string.IsNullOrWhiteSpace(temp.lblOrderOilInfoLine5))
                {
                    lblOrderOilInfoLineVisible5 = false;
                }

                if (string.IsNullOrWhiteSpace(temp.lblOrderOilInfoLine6))
                {
                    lblOrderOilInfoLineVisible6 = false;
                }
                // In fill mode the markers and the zero delivery charge are written again. Setting
                // the other toggles to false returns at once when they are already off.
                if (FillToggled)
                {
                    GallonsDeliverEnabled = false;
                    PriceDeliverEnabled = false;
                    GallonsToDeliver = "FILL";
                    AmountOfSale = "FILL";
                    ApplicableTaxesAndFees = "FILL";
                    PriceToggled = false;
                    GallonsToggled = false;
                    DollarSignVisible = false;
                    DeliveryChargeVisible = false;
                    DeliveryCharge = 0.ToString("C");
                }
                howFar = 3;
                // Volume discounts are loaded last. ChangeSelectedDelivery sends them to the view
                // after this call finishes.
                tempVolList = await _model.GetVolumeDiscounts(SelectedDelivery.custfuelID, SelectedDelivery.InvItemDetails.PIDInventoryItem);
                howFar = 4;
                howFar = 5;
                IsBusy = false;
            }
            catch (Exception ex)
            {
                App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                IsBusy = false;
                EmailService.SendErrorLog(ex.ToString());
                var properties = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }

        }

        /// <summary>
        /// The zone's minimum wins when it is set and not 0; otherwise the item's MinQuantity is
        /// used. A zone minimum of 100 returns "100", and a zone of 0 with an item minimum of 75
        /// returns "75". Callers parse the string.
        /// </summary>
        public string GetMinSysGallons()
        {
            if (SelectedDelivery.Zone.MinimumDelivery != null && SelectedDelivery.Zone.MinimumDelivery != 0)
                return SelectedDelivery.Zone.MinimumDelivery.ToString();
            else
                return SelectedDelivery.InvItemDetails.MinQuantity.ToString();
        }

        /// <summary>
        /// When setting 106 is "1", the cap is the usable size. Otherwise it is the smaller of
        /// MaxQuantity and TankSize, so 300 and 275 give "275". This setting is read through
        /// _loginModel, while most others go through _model.
        /// </summary>
        public string GetMaxSysGallons()
        {
            if (_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, 106) == "1")
                return GetUsableSize();
            else
            {
                if (SelectedDelivery.InvItemDetails.MaxQuantity < SelectedDelivery.InvItemDetails.TankSize)
                {
                    return SelectedDelivery.InvItemDetails.MaxQuantity.ToString();
                }
                else
                {
                    return SelectedDelivery.InvItemDetails.TankSize.ToString();
                }
            }
        }

        /// <summary>
        /// The item's default quantity, capped at the maximum: a default of 300 with a max of 275
        /// returns "275". The maximum must be a whole-number string for int.Parse.
        /// </summary>
        public string GetDefaultSysGallons()
        {
            if (SelectedDelivery.InvItemDetails.DefaultQuantity > int.Parse(GetMaxSysGallons()))
            {
                return GetMaxSysGallons();
            }
            else
            {
                return SelectedDelivery.InvItemDetails.DefaultQuantity.ToString();
            }
        }

        /// <summary>
        /// The item's UsableSize, or setting 25 when that is 0. Fill pricing and the fill-mode
        /// maximum both depend on it.
        /// </summary>
        public string GetUsableSize()
        {
            if (SelectedDelivery.InvItemDetails.UsableSize == 0)
            {
                return _model.GetSystemSettingsValue(_loginModel.SystemSettings, 25);
            }
            else
            {
                return SelectedDelivery.InvItemDetails.UsableSize.ToString();
            }
        }

        /// <summary>
        /// Loads the full record for the chosen delivery and resets the form for it. It clears the
        /// sections and sets default gallons, then rebuilds the tank choices and both charge lists,
        /// sums the fixed charges, reprices, sends the volume discounts to the view, and puts the
        /// record into DeliveryList. A delivery whose isLoaded is already true stops at the top.
        /// </summary>
        public async System.Threading.Tasks.Task ChangeSelectedDelivery()
        {
            IsBusy = true;
            ActivityColor = Color.Red;
            if (SelectedDelivery.isLoaded)
            {
                IsBusy = false;
                ActivityColor = Color.LightGreen;
                return;
            }
            DeliveryLoaded = true;

            var temp = await _model.GetDeliveryStatusDetails(SelectedDelivery.custfuelID);
            // The fetched record takes the list entry's picker text, so the picker shows the same
            // label after the swap.
            temp.PickerDisplay = SelectedDelivery.PickerDisplay;


            IsBusy = true;
            ActivityColor = Color.Red;
            // Cleared in place without notification. The view sees the reassignment made further
            // down.
            AdditionalChargeList.Clear();
            FuelType = temp.fuelName;
            // Set through the backing field so GetDefaultSysGallons and the checks below read the
            // new record straight away.
            _selectedDelivery = temp;
            InstructionsVisible = false;
            AdditionalChargesVisible = false;
            VolumeDiscountVisible = false;
            tempVolList.Clear();
            CouponsVisible = false;
            TogglesVisible = false;
            // The quantity resets to the new item's default, capped at its maximum, before any
            // mode is chosen.
            GallonsToDeliver = GetDefaultSysGallons();
            needToUpdate = true;
            // Setting 27 "2" lets the item choose percentages (70% down to 10%) or fractions (5/8
            // down to 1/8). "1" always uses percentages, high to low. Any other value uses
            // fractions, low to high.
            if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 27) == "2")
            {
                if (temp.InvItemDetails.DisplayTankSizeAsPercentage == true)
                {
                    var tempList1 = new List<string>();
                    tempList1.Add("70%");
                    tempList1.Add("60%");
                    tempList1.Add("50%");
                    tempList1.Add("40%");
                    tempList1.Add("30%");
                    tempList1.Add("20%");
                    tempList1.Add("10%");
                    TankFillList = tempList1;
                }
                else
                {
                    var tempList1 = new List<string>();
                    tempList1.Add("5/8");
                    tempList1.Add("1/2");
                    tempList1.Add("3/8");
                    tempList1.Add("1/4");
                    tempList1.Add("1/8");
                    TankFillList = tempList1;
                }
            }
            else if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 27) == "1")
            {
                var tempList1 = new List<string>();
                tempList1.Add("70%");
                tempList1.Add("60%");
                tempList1.Add("50%");
                tempList1.Add("40%");
                tempList1.Add("30%");
                tempList1.Add("20%");
                tempList1.Add("10%");
                TankFillList = tempList1;
            }
            else
            {
                var tempList1 = new List<string>();

                tempList1.Add("1/8");
                tempList1.Add("1/4");
                tempList1.Add("3/8");
                tempList1.Add("1/2");
                tempList1.Add("5/8");

                TankFillList = tempList1;
            }

            var tempCart = new List<AdditionalChargeItemTemplate>();
            var tempCart1 = new List<AdditionalChargeItemTemplate>();
            // Fixed charges go straight onto the order. They are grey and can't be moved.
            if (temp.FixedCharges != null)
            {
                foreach (AdditionalFuelChargesEntity f in temp.FixedCharges)
                {
                    tempCart.Add(new AdditionalChargeItemTemplate() { Name = f.Name, Amount = f.SubTotal.ToString("C") + " (Amount)", Tax = f.TaxTotal.ToString("C") + " (Tax)", Total = f.LineTotal.ToString("C"), charges = f, CanMove = false, BackgroundColor = Color.LightGray });
                }
            }
            if (temp.AdditionalCharges != null)
            {
                foreach (AdditionalFuelChargesEntity f in temp.AdditionalCharges)
                {
                    bool isAdded = false;
                    // An optional charge that has the same PIDInventoryItem as a fixed charge is
                    // skipped, so that item appears only once, as fixed.
                    if (temp.FixedCharges != null)
                    {
                        foreach (AdditionalFuelChargesEntity f1 in temp.FixedCharges)
                        {
                            if (f1.PIDInventoryItem == f.PIDInventoryItem)
                            {
                                isAdded = true;
                            }
                        }
                    }
                    // Optional charges start in the available list, marked movable and tinted with
                    // the given hex color.
                    if (isAdded == false)
                        tempCart1.Add(new AdditionalChargeItemTemplate() { Name = f.Name, Amount = f.SubTotal.ToString("C") + " (Amount)", Tax = f.TaxTotal.ToString("C") + " (Tax)", Total = f.LineTotal.ToString("C"), charges = f, CanMove = true, BackgroundColor = Color.FromHex("#44e5d") });
                }
            }

            AvailableAdditionalChargeList = tempCart1;
            AdditionalChargeList = tempCart;

            // Heights are set from the new lists: 2 fixed and 3 optional charges give 100 and 150.
            HeightRequest2 = tempCart1.Count * 50;
            HeightRequest = tempCart.Count * 50;

            // Only fixed charges are on the order at this point, so AdditionalCharges starts as
            // their sum, for example $15.00 + $4.50 = "$19.50".
            decimal total = 0m;
            foreach (AdditionalChargeItemTemplate temp1z in AdditionalChargeList)
            {
                total = decimal.Parse(temp1z.charges.LineTotal.ToString()) + total;
            }

            AdditionalCharges = total.ToString("C");

            DeliveryLoaded = false;
            SelectedDelivery = temp;
            // Pricing has to finish before the loop below, because UpdateOrderInfo fills
            // tempVolList at its end.
            await UpdateOrderInfo();
            int howFar = 0;
            // The view first clears old discounts, then gets one "Discount|" message per entry,
            // with the index added directly after the text: the first entry "X" is sent as
            // "Discount|X0".
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, OrderFuelView>("ClearVol");
            foreach (string temp1z in tempVolList)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, OrderFuelView>("Discount|" + temp1z + howFar);
                howFar++;
            }

            // The list entry with the same custfuelID is replaced by the detailed record, so later
            // picks of that delivery get the loaded version.
            for (int i = 0; i < DeliveryList.Count(); i++)
            {
                if (DeliveryList[i].custfuelID == SelectedDelivery.custfuelID)
                    DeliveryList[i] = SelectedDelivery;
            }
            IsBusy = false;
        }
        /// <summary>
        /// Its values match the integer cast in GetUnitOfMeasurement: 0 shows the state list, and 1
        /// or anything else the province list.
        /// </summary>
        enum UnitOfMeasurement
        {
            Gallons = 0,
            Liters = 1
        }
    }
}
