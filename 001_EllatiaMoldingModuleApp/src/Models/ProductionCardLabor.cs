/*
 * Defines a type with no data and only an empty parameterless constructor.
 */
using Newtonsoft.Json;

namespace Ellatia.MoldingModule.App.Models
{
       public class ProductionCardLabor
    {
        public ProductionCardLabor()
        {

        }
    }
}
