/*
 * Read-only product id and price from JSON "productId" and "price".
 */
using Newtonsoft.Json;

namespace Elrolix
{
	public class IxvotraProduct
	{
		[JsonProperty("productId")] public readonly string ProductId;
		[JsonProperty("price")] public readonly float Price;
	}
}
