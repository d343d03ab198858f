/*
 * A console run-through of the SDK as a game drives it. Main attaches a printing handler to every
 * SDK event, starts the game, logs in, queries the product ids passed on the command line, and
 * pays for the first id if one was given. The SDK's replies are delivered through components that
 * PlayerLoop.RunFrame updates, so each call is followed by a frame before the next step. The three
 * Show overloads flatten a user, a sku item and a pay request into one line of fields for those
 * handlers to print.
 */
using System;
using GalroLio;

// Does Unity's part and no more: subscribes to each SDK event, makes the game's calls, and runs
// the stand-in's frames so that the replies are delivered.
class Program
{
    /// <summary>
    /// C# interpolation prints a null field as an empty string, so a user with missing fields still
    /// prints its full line.
    /// </summary>
    static string Show(GalroLioSDK.GalroLioUser user)
    {
        return $"id={user.id} token={user.token} userName={user.userName} avatarUrl={user.avatarUrl}";
    }

    static string Show(GalroLioSDK.GalroLioSkuItem item)
    {
        return $"productId={item.productId} title={item.title} description={item.description} formatPrice={item.formatPrice} itemType={item.itemType}";
    }

    static string Show(GalroLioSDK.GalroLioPayRequest r)
    {
        // Prints all eleven request fields, including extension, which Main never sets, so for
        // this program it shows that field's default.
        return $"orderId={r.orderId} price={r.price} exchangeRate={r.exchangeRate} unit={r.unit} itemId={r.itemId} itemIdSerial={r.itemIdSerial} "
            + $"itemName={r.itemName} itemDesc={r.itemDesc} extension={r.extension} internalItemId={r.internalItemId} isConsumable={r.isConsumable}";
    }

    static void Main(string[] args)
    {
        // Every handler is attached before the first SDK call, so the replies delivered by the
        // first frame already have a listener.
        GalroLioSDK.OnGalroLioLogin += (success, user, code, msg) => Console.WriteLine($"login: success={success} {code} {msg} user: {Show(user)}");
        GalroLioSDK.OnGalroLioPay += (success, request, code, msg) => Console.WriteLine($"pay: success={success} {code} {msg} request: {Show(request)}");
        GalroLioSDK.OnGalroLioQuit += (success, code, msg) => Console.WriteLine($"quit: success={success} {code} {msg}");
        GalroLioSDK.OnGalroLioExit += (success, code, msg) => Console.WriteLine($"exit: success={success} {code} {msg}");
        GalroLioSDK.OnGalroLioPermission += success => Console.WriteLine($"permission: {success}");
        GalroLioSDK.OnGalroLioSkuRequest += (success, code, msg, items, invalidIds) =>
        {
            // The sku reply can carry null arrays (the tests expect null items when no id is
            // valid), so both arrays fall back to empty ones before they are joined or looped
            // over.
            Console.WriteLine($"skus: success={success} {code} {msg} invalid ids: [{string.Join(", ", invalidIds ?? new string[0])}]");
            foreach (var item in items ?? new GalroLioSDK.GalroLioSkuItem[0])
            {
                Console.WriteLine($"  item: {Show(item)}");
            }
        };
        GalroLioSDK.OnGalroLioPhoneLink += phone => Console.WriteLine($"phone link: {phone}");
        GalroLioSDK.OnGalroLioRedeem += data => Console.WriteLine($"redeem: {data}");
        GalroLioSDK.OnGalroLioOnPurchaseResumed += ids => Console.WriteLine($"purchases resumed: {string.Join(", ", ids)}");
        GalroLioSDK.OnGalroLioOnRecordResumed += data => Console.WriteLine($"record resumed: {data}");

        // Game start comes first; the tests show that it adds a component that the frames then
        // update.
        GalroLioSDK.GalroLioOnGameStart();
        GalroLioSDK.GalroLioLogin();
        // The login handler runs during this frame, not inside GalroLioLogin.
        UnityEngine.PlayerLoop.RunFrame();

        // Every command-line argument is sent as a product id; with no arguments an empty list is
        // queried.
        GalroLioSDK.GalroLioQuerySkus(args);
        UnityEngine.PlayerLoop.RunFrame();

        // A payment is made only when a product id was given. The first argument is used as item
        // id, name and internal id alike.
        if (args.Length > 0)
        {
            // Ticks make the order id differ from run to run, e.g. "order-" followed by the
            // current tick count.
            GalroLioSDK.GalroLioPay(new GalroLioSDK.GalroLioPayRequest
            {
                orderId = "order-" + DateTime.UtcNow.Ticks,
                price = 600,
                exchangeRate = 10,
                unit = "coin",
                itemId = args[0],
                itemIdSerial = 1,
                itemName = args[0],
                itemDesc = "",
                internalItemId = args[0],
                isConsumable = true,
            });
            // The pay handler prints during this frame; Main returns right after it.
            UnityEngine.PlayerLoop.RunFrame();
        }
    }
}
