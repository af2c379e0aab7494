/*
 * Data holder for a stock class, linked to its animal type through AnimalTypeId.
 */
namespace DalbeNia.Web.Models
{
    public class StockClassModel
    {
        public int StockClassId { get; set; }

        public string StockClassName { get; set; }

        public string StockClassDescription { get; set; }

        public int AnimalTypeId { get; set; }
    }
}
