using Resto.Front.Api.V6;

namespace LormeDor.Front.Plugins.AllaNor.UI
{
    static class MessagePopup
    {
        /// <summary>
        /// Shows the cashier a message as the front's error message.
        /// </summary>
        public static void ShowPopup(string message)
        {
            PluginContext.Operations.AddErrorMessage(message);
        }
    }
}
