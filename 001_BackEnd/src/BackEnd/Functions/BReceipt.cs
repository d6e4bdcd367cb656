/*
 * Routes purchase receipts for Google Play, the App Store and ONE store to the validators in
 * Backend.NewFunctions.Receipt, with one more form that takes a single ReceiptParam. Each Google
 * overload that has isSubscription picks between the subscription validator and the Play Store
 * validator; the Google overloads without it always use the Play Store validator. Receipts arrive
 * either as one JSON string or as a separate product id and token, and FromJson converts the first
 * shape into the second. Every check has a returning form and a callback form, and none keeps
 * state or alters the library's result.
 */
using LitJson;

namespace BackEnd.Functions
{
    /// <summary>
    /// Declares no fields, so every overload depends only on its arguments.
    /// </summary>
    public class BReceipt : Utils.Singleton<BReceipt>
    {
        /// <summary>
        /// isSubscription defaults to false, so IsValidateGooglePurchase(json, desc) reaches the
        /// Play Store validator. Passing true sends the same two arguments to the subscription
        /// validator instead.
        /// </summary>
        public BackendReturnObject IsValidateGooglePurchase(string json, string receiptDescription, bool isSubscription = false)
        {
            if (isSubscription)
            {
                return Backend.NewFunctions.Receipt.ValidateGoogleSubscriptionReceipt(json, receiptDescription);
            }
            else
            {
                return Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(json, receiptDescription);
            }
        }

        /// <summary>
        /// A call with three strings, such as (productId, token, desc), binds here rather than to
        /// the json form, and productId and token are forwarded in place of a JSON receipt.
        /// </summary>
        public BackendReturnObject IsValidateGooglePurchase(string productId, string token, string receiptDescription, bool isSubscription = false)
        {
            if (isSubscription)
            {
                return Backend.NewFunctions.Receipt.ValidateGoogleSubscriptionReceipt(productId, token, receiptDescription);
            }
            else
            {
                return Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(productId, token, receiptDescription);
            }
        }

        /// <summary>
        /// There is no isSubscription parameter, so a call with a price that binds here always uses
        /// the Play Store validator. A subscription with a price needs the next overload with
        /// isSubscription set to true.
        /// </summary>
        public BackendReturnObject IsValidateGooglePurchase(string json, string receiptDescription, decimal iapPrice, string iapCurrency)
        {
            return Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(json, receiptDescription, iapPrice, iapCurrency);
        }

        public BackendReturnObject IsValidateGooglePurchase(string json, string receiptDescription, bool isSubscription, decimal iapPrice, string iapCurrency)
        {
            if (isSubscription)
            {
                return Backend.NewFunctions.Receipt.ValidateGoogleSubscriptionReceipt(json, receiptDescription, iapPrice, iapCurrency);
            }
            else
            {
                return Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(json, receiptDescription, iapPrice, iapCurrency);
            }
        }

        public BackendReturnObject IsValidateGooglePurchase(string productId, string token, string receiptDescription, bool isSubscription, decimal iapPrice, string iapCurrency)
        {
            if (isSubscription)
            {
                return Backend.NewFunctions.Receipt.ValidateGoogleSubscriptionReceipt(productId, token, receiptDescription, iapPrice, iapCurrency);
            }
            else
            {
                return Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(productId, token, receiptDescription, iapPrice, iapCurrency);
            }
        }

        /// <summary>
        /// This form and the three other callback forms without isSubscription (json with price,
        /// productId/token, and productId/token with price) always call the Play Store validator.
        /// </summary>
        public void IsValidateGooglePurchase(string json, string receiptDescription, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(json, receiptDescription, afterCallback => callback(afterCallback));
        }

        public void IsValidateGooglePurchase(string json, string receiptDescription, decimal iapPrice, string iapCurrency, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(json, receiptDescription, iapPrice, iapCurrency, afterCallback => callback(afterCallback));
        }

        /// <summary>
        /// Branches the same way as the returning forms. The only difference is that the result
        /// goes to the wrapped callback, and a null callback fails only when the wrapper is
        /// invoked.
        /// </summary>
        public void IsValidateGooglePurchase(string json, string receiptDescription, bool isSubscription, Backend.BackendCallback callback)
        {
            if (isSubscription)
            {
                Backend.NewFunctions.Receipt.ValidateGoogleSubscriptionReceipt(json, receiptDescription, afterCallback => callback(afterCallback));
            }
            else
            {
                Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(json, receiptDescription, afterCallback => callback(afterCallback));
            }
        }

        public void IsValidateGooglePurchase(string json, string receiptDescription, bool isSubscription, decimal iapPrice, string iapCurrency, Backend.BackendCallback callback)
        {
            if (isSubscription)
            {
                Backend.NewFunctions.Receipt.ValidateGoogleSubscriptionReceipt(json, receiptDescription, iapPrice, iapCurrency, afterCallback => callback(afterCallback));
            }
            else
            {
                Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(json, receiptDescription, iapPrice, iapCurrency, afterCallback => callback(afterCallback));
            }
        }

        public void IsValidateGooglePurchase(string productId, string token, string receiptDescription, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(productId, token, receiptDescription, afterCallback => callback(afterCallback));
        }

        public void IsValidateGooglePurchase(string productId, string token, string receiptDescription, decimal iapPrice, string iapCurrency, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(productId, token, receiptDescription, iapPrice, iapCurrency, afterCallback => callback(afterCallback));
        }

        public void IsValidateGooglePurchase(string productId, string token, string receiptDescription, bool isSubscription, Backend.BackendCallback callback)
        {
            if (isSubscription)
            {
                Backend.NewFunctions.Receipt.ValidateGoogleSubscriptionReceipt(productId, token, receiptDescription, afterCallback => callback(afterCallback));
            }
            else
            {
                Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(productId, token, receiptDescription, afterCallback => callback(afterCallback));
            }
        }

        /// <summary>
        /// Here isSubscription comes after iapCurrency, whereas the json form with a price takes it
        /// before iapPrice. Callers who pass arguments by position must follow each signature's own
        /// order.
        /// </summary>
        public void IsValidateGooglePurchase(string productId, string token, string receiptDescription, decimal iapPrice, string iapCurrency, bool isSubscription, Backend.BackendCallback callback)
        {
            if (isSubscription)
            {
                Backend.NewFunctions.Receipt.ValidateGoogleSubscriptionReceipt(productId, token, receiptDescription, iapPrice, iapCurrency, afterCallback => callback(afterCallback));
            }
            else
            {
                Backend.NewFunctions.Receipt.ValidateGooglePlayStoreReceipt(productId, token, receiptDescription, iapPrice, iapCurrency, afterCallback => callback(afterCallback));
            }
        }

        /// <summary>
        /// Apple validation has no subscription branch. All four Apple overloads call
        /// ValidateAppStoreReceipt and differ only in whether they carry price and currency and
        /// whether they take a callback.
        /// </summary>
        public BackendReturnObject IsValidateApplePurchase(string json, string receiptDescription)
        {
            return Backend.NewFunctions.Receipt.ValidateAppStoreReceipt(json, receiptDescription);
        }

        public void IsValidateApplePurchase(string json, string receiptDescription, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Receipt.ValidateAppStoreReceipt(json, receiptDescription, afterCallback => callback(afterCallback));
        }

        public BackendReturnObject IsValidateApplePurchase(string json, string receiptDescription, decimal iapPrice, string iapCurrency)
        {
            return Backend.NewFunctions.Receipt.ValidateAppStoreReceipt(json, receiptDescription, iapPrice, iapCurrency);
        }

        public void IsValidateApplePurchase(string json, string receiptDescription, decimal iapPrice, string iapCurrency, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Receipt.ValidateAppStoreReceipt(json, receiptDescription, iapPrice, iapCurrency, afterCallback => callback(afterCallback));
        }

        /// <summary>
        /// isGlobal is forwarded as given, so the library makes any choice between ONE store
        /// variants, not this class.
        /// </summary>
        public BackendReturnObject IsValidateOneStorePurchase(bool isGlobal, string productId, string purchaseToken, string receiptDescription)
        {
            return Backend.NewFunctions.Receipt.ValidateOneStoreReceipt(isGlobal, productId, purchaseToken, receiptDescription);
        }

        public void IsValidateOneStorePurchase(bool isGlobal, string productId, string purchaseToken, string receiptDescription, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Receipt.ValidateOneStoreReceipt(isGlobal, productId, purchaseToken, receiptDescription, afterCallback => callback(afterCallback));
        }

        /// <summary>
        /// The ONE store forms take iapPrice as a string, unlike the decimal price of the Google
        /// and Apple forms, so a caller holding a decimal must convert it to text first.
        /// </summary>
        public BackendReturnObject IsValidateOneStorePurchase(bool isGlobal, string productId, string purchaseToken, string receiptDescription, string iapPrice, string iapCurrency)
        {
            return Backend.NewFunctions.Receipt.ValidateOneStoreReceipt(isGlobal, productId, purchaseToken, receiptDescription, iapPrice, iapCurrency);
        }

        public void IsValidateOneStorePurchase(bool isGlobal, string productId, string purchaseToken, string receiptDescription, string iapPrice, string iapCurrency, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Receipt.ValidateOneStoreReceipt(isGlobal, productId, purchaseToken, receiptDescription, iapPrice, iapCurrency, afterCallback => callback(afterCallback));
        }

        /// <summary>
        /// Delegates to the library to split a JSON receipt into productId and purchaseToken. The
        /// outputs fit the productId and token parameters of the token-based overloads above.
        /// </summary>
        public void FromJson(string json, out string productId, out string purchaseToken)
        {
            Backend.NewFunctions.Receipt.FromJson(json, out productId, out purchaseToken);
        }

        /// <summary>
        /// No branching happens here; the whole ReceiptParam goes to the library as one object.
        /// </summary>
        public BackendReturnObject ValidateReceipt(ReceiptParam param)
        {
            return Backend.NewFunctions.Receipt.ValidateReceipt(param);
        }

        public void ValidateReceipt(ReceiptParam param, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Receipt.ValidateReceipt(param, afterCallback => callback(afterCallback));
        }
    }
}
