/*
 * Reads appSettings values. A missing key gives null as a string, and a missing or non-numeric
 * value gives 0 as an integer, so "abc" yields 0.
 */
using System.Configuration;

namespace SharePint.Code
{
    /// <summary>
    /// web.config appSettings
    /// </summary>
    public class ConfigHelper
    {
        public static string GetConfigString(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        public static int GetConfigInt(string key)
        {
            int value;
            return int.TryParse(GetConfigString(key), out value) ? value : 0;
        }
    }
}
