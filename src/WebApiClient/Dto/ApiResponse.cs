/*
 * Shape of the cancel and confirm replies: a status text and an error_text message.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.AllaNor.WebApiClient.Dto
{
    public class ApiResponse
    {
        [JsonProperty("status")] public string Status { get; set; }
        
        [JsonProperty("error_text")] public string ErrorMessage { get; set; }
    }
}
