/*
 * Shape of the hold reply: JSON key OfferId maps to Offer, and error_text maps to Error.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.AllaNor.WebApiClient.Dto
{
    public class ApiHoldResponse
    {
        [JsonProperty("OfferId")] public string Offer { get; set; }

        [JsonProperty("status")] public string Status { get; set; }
        
        [JsonProperty("error_text")] public string Error { get; set; }
    }
}
