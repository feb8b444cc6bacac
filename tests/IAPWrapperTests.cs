/*
 * Drives IAPWrapper's callback API against the in-memory StoreContext stub. Each helper hands the
 * callback a TaskCompletionSource so the test can await the answer as a tuple. All tests share the
 * one StoreContext, so each lists products under its own IDs. Purchase sets the PurchaseStatus
 * that the following purchases will see.
 */
using System;
using System.Threading.Tasks;
using Windows.Services.Store;
using Xunit;

namespace IAPWrapper.Tests
{
    // One class, so that its tests run in turn on the one shared StoreContext.
    public class IAPWrapperTests
    {
        /// <summary>
        /// GetDefault always returns the stub's single instance, so listings and PurchaseStatus set
        /// here reach any code that calls it.
        /// </summary>
        private static readonly StoreContext s_Store = StoreContext.GetDefault();

        private static Task<(bool, string)> QuerySKU(string storeIDs)
        {
            var answer = new TaskCompletionSource<(bool, string)>();
            IAPWrapper.QuerySKU(storeIDs, (success, json) => answer.SetResult((success, json)));
            return answer.Task;
        }

        private static Task<(int, string)> Purchase(string storeID, StorePurchaseStatus status)
        {
            var answer = new TaskCompletionSource<(int, string)>();
            // Set before the call because the stub reads PurchaseStatus inside
            // RequestPurchaseAsync; it stays set for later calls until it is changed.
            s_Store.PurchaseStatus = status;
            IAPWrapper.Purchase(storeID, (code, message) => answer.SetResult((code, message)));
            return answer.Task;
        }

        private static Task<(int, string)> Consume(string storeID, string trackingId)
        {
            var answer = new TaskCompletionSource<(int, string)>();
            IAPWrapper.Consume(storeID, trackingId, (code, message) => answer.SetResult((code, message)));
            return answer.Task;
        }

        [Fact]
        public async Task QuerySKUAnswersTheListedProductsAsJson()
        {
            s_Store.ListProduct("9QUERY000001", "UnmanagedConsumable", "$0.99");
            s_Store.ListProduct("9QUERY000002", "UnmanagedConsumable", "$1.99");

            // The expected JSON keeps the requested order and drops the unlisted ID.
            Assert.Equal((true, "{\"skudetails\":[{\"sku\":\"9QUERY000001\",\"price\":\"$0.99\"},{\"sku\":\"9QUERY000002\",\"price\":\"$1.99\"}]}"),
                await QuerySKU("9QUERY000001,9NOTLISTED00,9QUERY000002"));
            Assert.Equal((false, new NullReferenceException().Message), await QuerySKU(null));
        }

        [Fact]
        public async Task PurchaseMapsTheStoresAnswerToAResultCode()
        {
            s_Store.ListProduct("9PURCHASE001", "UnmanagedConsumable", "$0.99");

            // Expected mapping: NotPurchased gives 1, AlreadyPurchased gives 0, and ServerError
            // gives -1 with the status name; an unlisted ID gives -1 with a message that names it,
            // taken from the stub's ExtendedError.
            Assert.Equal((1, ""), await Purchase("9PURCHASE001", StorePurchaseStatus.NotPurchased));
            Assert.Equal((0, ""), await Purchase("9PURCHASE001", StorePurchaseStatus.AlreadyPurchased));
            Assert.Equal((-1, "ServerError"), await Purchase("9PURCHASE001", StorePurchaseStatus.ServerError));
            var (code, message) = await Purchase("9NOTLISTED01", StorePurchaseStatus.Succeeded);
            Assert.Equal(-1, code);
            Assert.Contains("9NOTLISTED01", message);
        }

        [Fact]
        public async Task ConsumeReportsAPaidConsumableAsFulfilledOnce()
        {
            s_Store.ListProduct("9CONSUME0001", "UnmanagedConsumable", "$0.99");

            // Order matters. The purchase raises the balance from 0 to 1, and the first consume
            // spends it. The second consume finds the balance spent, so the stub answers
            // InsufficentQuantity with 0 remaining.
            Assert.Equal((-1, "Incorrect trackingId"), await Consume("9CONSUME0001", "not-a-guid"));
            Assert.Equal((0, ""), await Purchase("9CONSUME0001", StorePurchaseStatus.Succeeded));
            Assert.Equal((0, ""), await Consume("9CONSUME0001", Guid.NewGuid().ToString()));
            Assert.Equal((-1, "InsufficentQuantity:0"), await Consume("9CONSUME0001", Guid.NewGuid().ToString()));
        }
    }
}
