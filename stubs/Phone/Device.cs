/*
 * Stand-ins for the phone's store licence, device properties and URL encoding.
 * LicenseInformation stands in for the app store and always answers that the app is an unpaid
 * trial. DeviceExtendedProperties stands in for the device: its DeviceUniqueId is a stable 20-byte
 * hash of this machine's and user's names. HttpUtility hands UrlEncode on to WebUtility.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            if (propertyName != "DeviceUniqueId")
                throw new ArgumentOutOfRangeException("propertyName");

            using (var sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
            }
        }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }
    }
}
