/*
 * Extension helpers that tag front-end messages with a fixed plugin name, obtain credentials by a
 * fixed PIN, and build a hash set from a sequence.
 */
using System.Collections.Generic;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Data.Security;

namespace LormeDor.Front.Plugins.AllaNor
{
    static class Extensions
    {
        private const string UserFriendlyPluginName = "AllaNor";

        private static readonly string UserPin = "USER_PIN_PLACEHOLDER";
        
        public static void AddNotificationMessage(this IOperationService service, string message)
        {
            service.AddNotificationMessage(message, UserFriendlyPluginName);
        }

        public static void AddErrorMessage(this IOperationService service, string message)
        {
            service.AddErrorMessage(message, UserFriendlyPluginName);
        }

        public static void AddWarningMessage(this IOperationService service, string message)
        {
            service.AddWarningMessage(message, UserFriendlyPluginName);
        }
        
        /// <summary>
        /// Authenticates with the UserPin value; the payment processor passes these credentials to
        /// ChangePaymentItemSum.
        /// </summary>
        public static ICredentials GetCredentials(this IOperationService service)
        {
            return service.AuthenticateByPin(UserPin);
        }

        /// <summary>
        /// Duplicates collapse into one element under the default equality comparer of T.
        /// </summary>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source) => new HashSet<T>(source);
    }
}
