/*
 * Declares an empty model with only a parameterless constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Cyrotor.RestHelper;

namespace MELREVIO.Models
{
    public class RouteStopAPI
    {
        public RouteStopAPI()
        {
        }
    }
}
