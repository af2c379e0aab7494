/*
 * Named series pairing MobName with its list of ClientMobData points.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class ClientMobGraphData
    {
        public string MobName { get; set; }
        public List<ClientMobData> MobTotals { get; set; }
    }
}
