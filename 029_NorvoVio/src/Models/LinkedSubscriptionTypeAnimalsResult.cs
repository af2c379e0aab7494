/*
 * A result row with an animal name, two nullable IDs, and a price that cannot be null.
 */
using System;

namespace NorvoVio.Models
{
    public class LinkedSubscriptionTypeAnimalsResult
    {
        public string AnimalName { get; set; }

        public Nullable<int> SubscriptionTypeAnimalID { get; set; }

        public Nullable<int> AnimalTypeID { get; set; }

        public double Price { get; set; }
    }
}
