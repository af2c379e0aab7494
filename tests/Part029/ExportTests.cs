/*
 * Checks that ExportCollectionAsCSV writes the property names as a quoted header and each object
 * as a quoted row, with inner quotes doubled and a null string written as an empty quoted field.
 */
using System.IO;
using System.Text;
using NorvoVio;
using Xunit;

namespace Enterprise.Tests.Part029
{
    public class ExportTests
    {
        private class Row
        {
            public int ClientID { get; set; }
            public string ClientName { get; set; }
        }

        [Fact]
        public void Client_export_writes_a_header_and_one_quoted_row_per_client()
        {
            var path = Path.GetTempFileName();
            try
            {
                // UTF8Encoding(false) writes no byte order mark, so the first line read back is
                // exactly the header.
                using (var sw = new StreamWriter(path, false, new UTF8Encoding(false)))
                {
                    ExportCollectionAsCSV.WriteToFile(sw, new[] { new Row { ClientID = 4, ClientName = "Hill, \"Top\" Farm" }, new Row { ClientID = 5 } });
                }

                Assert.Equal(new[] { "\"ClientID\",\"ClientName\"", "\"4\",\"Hill, \"\"Top\"\" Farm\"", "\"5\",\"\"" }, File.ReadAllLines(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
