// The caller's part, as Unity's purchasing package plays it, against the stand-in store; each answer is awaited.
using System;
using System.Threading.Tasks;
using Windows.Services.Store;
using static IAPWrapper.IAPWrapper;

// The third ID in the query below is not listed, so the stub leaves it out of the products it
// returns.
var store = StoreContext.GetDefault();
store.ListProduct("9NBLGGH4R315", "UnmanagedConsumable", "$0.99");
store.ListProduct("9NBLGGH4R316", "UnmanagedConsumable", "$4.99");

Console.WriteLine(await Answer(done => QuerySKU("9NBLGGH4R315,9NBLGGH4R316,9NOTLISTED00",
    (success, json) => done($"QuerySKU: {success} {json}"))));
// PurchaseStatus stays at NotPurchased, so this purchase adds no balance and the consume after it
// finds nothing to use up.
Console.WriteLine(await Answer(done => Purchase("9NBLGGH4R315",
    (code, message) => done($"Purchase: {code} {message}"))));
Console.WriteLine(await Answer(done => Consume("9NBLGGH4R315", Guid.NewGuid().ToString(),
    (code, message) => done($"Consume: {code} {message}"))));
// The tests expect a tracking ID that is not a GUID to be answered with -1 and "Incorrect
// trackingId".
Console.WriteLine(await Answer(done => Consume("9NBLGGH4R315", "not-a-guid",
    (code, message) => done($"Consume: {code} {message}"))));

// Makes a callback call awaitable: the callback gets SetResult, so the task completes on its first
// call, and a second call would throw.
static Task<string> Answer(Action<Action<string>> call)
{
    var answer = new TaskCompletionSource<string>();
    call(answer.SetResult);
    return answer.Task;
}
