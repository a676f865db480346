/*
 * Static properties shared by the whole service; GetSettings fills SqlServer and ServerInfo, and
 * OnStart fills ServerVersion.
 */
using System;
using System.Collections.Generic;

namespace RaltaZo.Server
{
    static class Globals
    {
        public static string SqlServer {get; set;}
        public static string ServerInfo { get; set; }
        public static Dictionary<String,Dictionary<string, int>> Lookups { get; set; }
        public static string ServerVersion { get; set; }
    }
}
