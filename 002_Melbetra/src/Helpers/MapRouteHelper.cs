/*
 * Reads the total travel time and distance from the first leg of the first route in a JsRoute
 * response. Both methods return zero when the route is null or its first route has no leg.
 */
using Melbetra.Models;
using System;
using System.Linq;

namespace Melbetra.Helpers
{
    public class MapRouteHelper
    {
        public static TimeSpan GetTotalDurationFromResponse(JsRoute route)
        {
            TimeSpan duration = new TimeSpan();

            try
            {
                if (route != null)
                {
                    var leg = route.Routes.First().Legs.FirstOrDefault();
                    if(leg != null && leg.Steps?.Any() == true)
                    {
                        // The step durations are summed as seconds. Any exception inside the try
                        // block leaves the zero TimeSpan as the result.
                        var sec = leg.Steps.Sum(s => s.Duration.Value);
                        duration = TimeSpan.FromSeconds(sec.Value);
                    }                     
                }
            }
            catch (Exception)
            {
            }

            return duration;
        }

        public static decimal GetTotalDistanceFromResponse(JsRoute route)
        {
            if (route != null)
            {
                // This method has no try block, so an empty Routes list makes First() throw to the
                // caller.
                var leg = route.Routes.First().Legs.FirstOrDefault();
                if (leg != null)
                {
                    return (decimal)leg.Distance.Value;
                }
            }
            return 0;
        }
    }
}
