/*
 * Computes the great-circle distance between two "longitude,latitude" strings with the haversine
 * formula, on a sphere whose radius is the WGS84 equatorial radius.
 */
using System;
using System.Globalization;

namespace SharePint.Code
{
    /// <summary>
    /// 地图距离
    /// </summary>
    public class MapHelper
    {
        /// <summary>
        /// 椭球（长半轴，米）
        /// </summary>
        public enum GaussSphere
        {
            Wgs84
        }

        /// <summary>
        /// 两个 "经度,纬度" 之间的大圆距离（米）
        /// </summary>
        public static double DistanceOfTwoPoints(string lngLat1, string lngLat2, GaussSphere sphere)
        {
            const double radius = 6378137.0; // WGS84
            var a = lngLat1.Split(',');
            var b = lngLat2.Split(',');
            double lng1 = Rad(a[0]), lat1 = Rad(a[1]), lng2 = Rad(b[0]), lat2 = Rad(b[1]);
            double h = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin((lng2 - lng1) / 2), 2);
            // Clamping to 1 keeps Asin defined when rounding pushes the root past 1; two points
            // one degree of latitude apart give about 111,319 m.
            return 2 * radius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        private static double Rad(string degrees)
        {
            // Non-numeric text throws a FormatException; input with fewer than two comma-separated
            // parts already fails when indexed.
            return double.Parse(degrees.Trim(), CultureInfo.InvariantCulture) * Math.PI / 180.0;
        }
    }
}
