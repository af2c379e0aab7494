/*
 * Breed lookup row that derives a display group label and a matching sort rank from its flags and
 * owning client.
 */
using System;

namespace DalbeNia.Web.Models
{
    public class BreedLookup
    {
        public int? BreedID { get; set; }
        public string BreedName { get; set; }
        public int SortOrder { get; set; }
        public bool IsCommon { get; set; }
        public bool IsRecent { get; set; }
        public int ClientID { get; set; }

        /// <summary>
        /// Checks run in priority order, so a breed that is both recent and common falls under
        /// Recent, and the Add New... entry gets no group at all.
        /// </summary>
        public string BreedGroup
        {
            get
            {
                if (string.Equals(BreedName, "Add New...", StringComparison.OrdinalIgnoreCase))
                    return null;
                if (IsRecent) return "Recent";
                if (IsCommon) return "Common";
                if (ClientID > 0) return "Client Created";

                return "Shared";
            }
        }


        /// <summary>
        /// Ranks follow BreedGroup's order, so Add New... sorts first at 0 and Shared breeds sort
        /// last at 4.
        /// </summary>
        public int BreedGroupOrder
        {
            get
            {
                if (string.Equals(BreedName, "Add New...", StringComparison.OrdinalIgnoreCase))
                    return 0;
                if (IsRecent) return 1;
                if (IsCommon) return 2;
                if (ClientID > 0) return 3;

                return 4;
            }
        }
    }
}
