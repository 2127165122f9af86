/*
 * Caches the executing assembly's version and its string form in static fields, each computed on
 * first read.
 */
using System;
using System.Reflection;

namespace Intel.DSA.Service
{
    public class SelfVersion
    {
        private static Version _dsaVersion;
        private static string _dsaVersionString;

        /// <summary>
        /// Reading the string first also fills the version cache.
        /// </summary>
        public static string DsaVersionString => _dsaVersionString ?? (_dsaVersionString = DsaVersion.ToString());

        public static Version DsaVersion =>
            _dsaVersion ?? (_dsaVersion = Assembly.GetExecutingAssembly().GetName().Version);
    }
}
