// Stand-in for the SDK's servers: products, billing (unpaid unless a test marks the receipt paid), purchases and mail.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Elrolix.Stubs
{
    public sealed partial class StandInServer
    {
        // Constants.PurchaseStatusFilter
        private const int Completed = 2;
        private const int Claimed = 3;
        // Constants.Platform.Unknown: a product for every platform
        private const int AnyPlatform = 1;

        private readonly HashSet<string> _paidReceipts = new HashSet<string>();

        /// <summary>Test hook: from now on the billing endpoints accept this receipt as paid.</summary>
        public void MarkPaid(string receipt)
        {
            lock (_lock)
                _paidReceipts.Add(receipt);
        }

        /// <summary>The "products" array of the game's products file, the version named by its settings.json.</summary>
        private JsonArray Products(string game)
        {
            var version = ContentJson($"settings/{game}/settings.json")?["products"]?["version"];
            return version == null ? null : ContentJson($"products/{game}/products_v{version}.json")?["products"] as JsonArray;
        }

        private Reply GetProducts(Dictionary<string, string> query)
        {
            query.TryGetValue("game_id", out var game);
            query.TryGetValue("platform", out var platformText);
            var platform = Number(platformText, "platform", AnyPlatform);
            var products = string.IsNullOrEmpty(game) ? null : Products(game);
            if (products == null)
                return Error(404, "no products for game " + game);
            return Json(new JsonArray(products
                .Where(p => (int?) p?["platform"] == AnyPlatform || (int?) p?["platform"] == platform)
                .Select(p => p.DeepClone()).ToArray()));
        }

        private Reply GetPurchases(User user, Dictionary<string, string> query)
        {
            query.TryGetValue("status", out var statusText);
            var status = Number(statusText, "status", 0);
            return Json(new JsonArray(user.Purchases
                .Where(p => status == 0 || (int) p["status"] == status)
                .Select(p => p.DeepClone()).ToArray()));
        }

        /// <summary>
        /// validate, restore and bypass: a receipt no test marked paid is refused; a paid one becomes (once) a
        /// completed purchase of the product named by item_id (its base_id or store item_id).
        /// </summary>
        private Reply Validate(User user, JsonObject body)
        {
            var receipt = Text(body, "receipt");
            if (!_paidReceipts.Contains(receipt))
                return Error(402, "the receipt is not paid");
            if (user.PurchasesByReceipt.TryGetValue(receipt, out var known))
                return Json(known.DeepClone());

            var itemId = Text(body, "item_id");
            var product = Products(user.Game)?.OfType<JsonObject>()
                .FirstOrDefault(p => (string) p["base_id"] == itemId || (string) p["item_id"] == itemId);
            if (product == null)
                return Error(404, "no such product: " + itemId);

            var orderId = body["order_id"] is JsonValue order && order.TryGetValue<string>(out var given) && given != ""
                ? given
                : "order-" + Guid.NewGuid().ToString("N");
            var purchase = new JsonObject
            {
                ["id"] = (string) product["item_id"],
                ["baseProductId"] = (string) product["base_id"],
                ["priceUSD"] = (float) product["price"],
                ["priceElrolix"] = (float) product["price"],
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["guid"] = Guid.NewGuid().ToString(),
                ["orderId"] = orderId,
                ["sandbox"] = false,
                ["items"] = new JsonArray((string) product["base_id"]),
                ["status"] = Completed
            };
            user.Purchases.Add(purchase);
            user.PurchasesByReceipt[receipt] = purchase;
            return Json(purchase.DeepClone());
        }

        private JsonObject FindOrder(User user, JsonObject body)
        {
            var orderId = Text(body, "un_order_id");
            return user.Purchases.FirstOrDefault(p => (string) p["orderId"] == orderId);
        }

        private Reply Complete(User user, JsonObject body)
        {
            var purchase = FindOrder(user, body);
            if (purchase == null)
                return Error(404, "no such order");
            if ((int) purchase["status"] < Completed)
                purchase["status"] = Completed;
            return Json(new JsonObject
            {
                ["guid"] = purchase["guid"]?.DeepClone(),
                ["time"] = purchase["time"]?.DeepClone(),
                ["items"] = purchase["items"]?.DeepClone(),
                ["orderId"] = purchase["orderId"]?.DeepClone()
            });
        }

        private Reply Claim(User user, JsonObject body)
        {
            var purchase = FindOrder(user, body);
            if (purchase == null)
                return Error(404, "no such order");
            purchase["status"] = Claimed;
            return Json(purchase.DeepClone());
        }

        /// <summary>The user's mail (a copy of the content folder's mail.json made when the user was created).</summary>
        private Reply GetMail(User user, Dictionary<string, string> query)
        {
            query.TryGetValue("state", out var stateText);
            var state = Number(stateText, "state", -1);
            return Json(new JsonArray(user.Mail
                .Where(m => state == -1 || ((int?) m?["state"] ?? 0) == state)
                .Select(m => m?.DeepClone()).ToArray()));
        }
    }
}
