/*
 * Holds three decimal amounts for resin, catalyst and dye, with no persistence attributes.
 */
namespace Ellatia.MoldingModule.App.Models
{
    public class FlowAmount
    {
        public decimal Resin { get; set; }
        public decimal Catalyst { get; set; }
        public decimal Dye { get; set; }
    }
}
