/*
 * Decides whether a client IP address geolocates to India using the bundled GeoLite2 country
 * database. IsValidIndianIp parses the address through IsValidateIP, then looks it up and compares
 * the ISO code with IN. Outside live mode, empty and loopback addresses are accepted first.
 */
using MaxMind.GeoIP2;
using MaxMind.GeoIP2.Responses;
using System;
using System.Net;
using System.Net.Sockets;
using System.Web.Configuration;

namespace PaymentGateway.Helper
{
    public class MaxMindSecurity
    {
        private static string filePath;

        public static bool IsMaxMindValid()
        {
            return true;
        }

        public static bool IsValidIndianIp(string ipAddress)
        {
            if (Shared.Helper.Environments.IsLive == false)
            {
                if (string.IsNullOrEmpty(ipAddress) || ipAddress == "::1" || ipAddress == "127.0.0.1")
                {
                    return true;
                }
            }
            IPAddress address;

            // The database path is built once from the application base directory and cached in a
            // static field for later calls.
            if (string.IsNullOrEmpty(filePath))
            {
                var assemblyLocation = AppDomain.CurrentDomain.BaseDirectory;
                filePath = assemblyLocation + @"App_Data\GeoLite2-Country.mmdb";
            }
            if (IsValidateIP(ipAddress, out address))
            {
                // Each call loads the whole database into memory and disposes it afterward.
                using (var reader = new DatabaseReader(filePath, MaxMind.Db.FileAccessMode.Memory))
                {
                    CountryResponse country = reader.Country(address);
                    return (country?.Country?.IsoCode ?? "") == "IN";
                }
            }

            return false;
        }

        public static bool IsValidateIP(string Address, out IPAddress address)
        {
            if (IPAddress.TryParse(Address, out address))
            {
                switch (address.AddressFamily)
                {
                    // Only IPv4 and IPv6 parse results count as valid.
                    case AddressFamily.InterNetwork:
                    case AddressFamily.InterNetworkV6:
                        return true;
                    default:
                        return false;
                }
            }
            return false;
        }
    }
}
