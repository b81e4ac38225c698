/*
 * Shape of the auth reply, from which Auth reads the status and the token.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.AllaNor.WebApiClient.Dto
{
    public class ApiLoginResponse
    {
        [JsonProperty("token")] public string Token { get; set; }
        
        [JsonProperty("status")] public string Status { get; set; }
    }
}
