using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RaltaZo.Shared;
using Xunit;

namespace RaltaZo.Tests
{
    // what the service tests share: unique names, the ID of a save that must succeed, the IDs a table lists
    static class TestData
    {
        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, so runs against the same database don't
        /// collide with earlier rows.
        /// </summary>
        public static string Unique(string name)
        {
            return name + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public static int Saved(SaveResult result)
        {
            // On failure, the service's message becomes the assertion text.
            Assert.True(result.OK, result.Message);
            return result.ID;
        }

        public static List<int> IDs(DataTable table, string column)
        {
            Assert.NotNull(table);
            return table.Rows.Cast<DataRow>().Select(r => (int)r[column]).ToList();
        }
    }
}
