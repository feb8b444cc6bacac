/*
 * Wraps the Windows Store StoreContext for three operations: listing consumable products by store
 * ID, buying one product, and reporting a consumable as fulfilled. Each static method binds the
 * shared context to the process main window, awaits the Store call, and maps the outcome to either
 * a success flag or a MicrosoftResult code plus a message. Results, Store errors and thrown
 * exceptions all go out only through the callback, since the methods are async void and return
 * nothing awaitable. The callback string parameters are marshalled as LPStr when the delegates
 * cross to native code.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Defective.JSON;
using Windows.Services.Store;

namespace IAPWrapper
{
    public class IAPWrapper
    {
        /// <summary>
        /// COM interface cast onto the StoreContext to hand it an owner window handle for the Store
        /// UI it shows.
        /// </summary>
        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }

        /// <summary>
        /// One context is created when the class is first used and shared by all three methods;
        /// each call initializes it with the window again before using it.
        /// </summary>
        private static StoreContext s_StoreContext = StoreContext.GetDefault();

        /// <summary>
        /// Integer codes passed to the Purchase and Consume callbacks: 0 success, 1 user cancel, -1
        /// any failure.
        /// </summary>
        private enum MicrosoftResult
        {
            Ok = 0,
            Canceled = 1,
            Error = -1,
        }

        public delegate void QuerySKUCallback(bool success, [MarshalAs(UnmanagedType.LPStr)] string jsonResult);

        public static async void QuerySKU(string storeIDs, QuerySKUCallback callback)
        {
            try
            {
                // The cast goes through object because StoreContext does not declare this
                // interface, so the runtime queries the underlying COM object; if that fails, the
                // exception is reported by the catch below.
                IInitializeWithWindow iw = (IInitializeWithWindow)(object)s_StoreContext;
                iw.Initialize(Process.GetCurrentProcess().MainWindowHandle);
                // Only products of kind "UnmanagedConsumable" are requested, and storeIDs is
                // comma-separated with no trimming, so "a,b" asks for "a" and "b" but "a, b" asks
                // for " b". Because of ConfigureAwait(false), the rest of the method and the
                // callback may run on a thread-pool thread rather than the caller's.
                var storeProductResult = await s_StoreContext.GetStoreProductsAsync(new[] { "UnmanagedConsumable" }, storeIDs.Split(',')).AsTask().ConfigureAwait(false);
                // A Store-side error reports only its message, with success false.
                if (storeProductResult.ExtendedError != null)
                {
                    callback?.Invoke(false, storeProductResult.ExtendedError.Message);
                    return;
                }

                var mainParent = new JSONObject();
                var productDetails = new JSONObject(JSONObject.Type.Array);
                // If no products come back, the callback still gets success with an empty
                // skudetails array.
                if (storeProductResult?.Products != null)
                {
                    foreach (var item in storeProductResult.Products)
                    {
                        var detail = new JSONObject();
                        // Products is keyed by store ID, so item.Value is the product; the result
                        // has the form {"skudetails":[{"sku":...,"price":...}]}, with price as the
                        // Store's formatted, currency-bearing string.
                        detail.AddField("sku", item.Value.StoreId);
                        detail.AddField("price", item.Value.Price.FormattedPrice);
                        productDetails.Add(detail);
                    }
                }

                mainParent.AddField("skudetails", productDetails);
                callback?.Invoke(true, mainParent.ToString());
            }
            catch (Exception e)
            {
                // Any exception, including Split on a null storeIDs, is reported as failure with
                // its message.
                callback?.Invoke(false, e.Message);
            }
        }

        public delegate void PurchaseCallback(int resultCode, [MarshalAs(UnmanagedType.LPStr)] string resultMessage);

        public static async void Purchase(string storeID, PurchaseCallback callback)
        {
            try
            {
                IInitializeWithWindow iw = (IInitializeWithWindow)(object)s_StoreContext;
                iw.Initialize(Process.GetCurrentProcess().MainWindowHandle);
                var purchaseResult = await s_StoreContext.RequestPurchaseAsync(storeID).AsTask().ConfigureAwait(false);
                if (purchaseResult.ExtendedError != null)
                {
                    callback?.Invoke((int)MicrosoftResult.Error, purchaseResult.ExtendedError.Message);
                    return;
                }

                MicrosoftResult result;
                string additionalMessage = "";
                // AlreadyPurchased counts as Ok, like Succeeded; NotPurchased becomes Canceled.
                // Both leave the message empty, while the error cases name their cause.
                switch (purchaseResult.Status)
                {
                    case StorePurchaseStatus.Succeeded:
                    case StorePurchaseStatus.AlreadyPurchased:
                        result = MicrosoftResult.Ok;
                        break;
                    case StorePurchaseStatus.NotPurchased:
                        result = MicrosoftResult.Canceled;
                        break;
                    case StorePurchaseStatus.NetworkError:
                        result = MicrosoftResult.Error;
                        additionalMessage = "NetworkError";
                        break;
                    case StorePurchaseStatus.ServerError:
                        result = MicrosoftResult.Error;
                        additionalMessage = "ServerError";
                        break;
                    default:
                        result = MicrosoftResult.Error;
                        additionalMessage = "UnknownError";
                        break;
                }

                callback?.Invoke((int)result, additionalMessage);
            }
            catch (Exception e)
            {
                callback?.Invoke((int)MicrosoftResult.Error, e.Message);
            }
        }

        public delegate void ConsumeCallback(int resultCode, [MarshalAs(UnmanagedType.LPStr)] string resultMessage);

        public static async void Consume(string storeID, string trackingId, ConsumeCallback callback)
        {
            try
            {
                IInitializeWithWindow iw = (IInitializeWithWindow)(object)s_StoreContext;
                iw.Initialize(Process.GetCurrentProcess().MainWindowHandle);
                // A trackingId that does not parse as a GUID fails before any Store call is made.
                if (!Guid.TryParse(trackingId, out var trackGuid))
                {
                    callback?.Invoke((int)MicrosoftResult.Error, "Incorrect trackingId");
                    return;
                }

                var consumeResult =
                    await s_StoreContext.ReportConsumableFulfillmentAsync(storeID, 1, trackGuid).AsTask().ConfigureAwait(false);
                if (consumeResult.ExtendedError != null)
                {
                    callback?.Invoke((int)MicrosoftResult.Error, consumeResult.ExtendedError.Message);
                    return;
                }

                MicrosoftResult result;
                string additionalMessage = "";
                switch (consumeResult.Status)
                {
                    case StoreConsumableStatus.Succeeded:
                        result = MicrosoftResult.Ok;
                        break;
                    case StoreConsumableStatus.InsufficentQuantity:
                        result = MicrosoftResult.Error;
                        // Carries the remaining balance, so a product with none left gives
                        // "InsufficentQuantity:0".
                        additionalMessage = $"InsufficentQuantity:{consumeResult.BalanceRemaining}";
                        break;
                    case StoreConsumableStatus.NetworkError:
                        result = MicrosoftResult.Error;
                        additionalMessage = "NetworkError";
                        break;
                    case StoreConsumableStatus.ServerError:
                        result = MicrosoftResult.Error;
                        additionalMessage = "ServerError";
                        break;
                    default:
                        result = MicrosoftResult.Error;
                        additionalMessage = "UnknownError";
                        break;
                }

                callback?.Invoke((int)result, additionalMessage);
            }
            catch (Exception e)
            {
                // Exceptions, for example from the window cast or the Store call, become the Error
                // code with the exception message.
                callback?.Invoke((int)MicrosoftResult.Error, e.Message);
            }
        }
    }
}
