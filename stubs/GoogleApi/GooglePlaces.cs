// Stand-in for GoogleApi's GooglePlaces (assembly GoogleApi), written from this app's callers in
// BookingWherePageViewModel: GooglePlaces.AutoComplete.QueryAsync(PlacesAutoCompleteRequest) for the
// address suggestions and GooglePlaces.Details.QueryAsync(PlacesDetailsRequest) for a chosen place's
// country and province. Both answer from the places the stand-in ships (PlaceBook); the key is
// accepted but not checked.
using System;
using System.Linq;
using System.Threading.Tasks;
using GoogleApi.Entities.Common.Enums;
using GoogleApi.Entities.Places.AutoComplete.Request;
using GoogleApi.Entities.Places.AutoComplete.Response;
using GoogleApi.Entities.Places.Common;
using GoogleApi.Entities.Places.Details.Request;
using GoogleApi.Entities.Places.Details.Response;

namespace GoogleApi
{
    public static class GooglePlaces
    {
        public static AutoCompleteApi AutoComplete { get; } = new AutoCompleteApi();
        public static DetailsApi Details { get; } = new DetailsApi();

        /// <summary>Text to suggestions: the places whose description holds every word of the
        /// input, nearest to the request's Location first when one is given.</summary>
        public sealed class AutoCompleteApi
        {
            public Task<PlacesAutoCompleteResponse> QueryAsync(PlacesAutoCompleteRequest request)
            {
                if (request == null)
                    throw new ArgumentNullException(nameof(request));
                var predictions = PlaceBook.MatchInput(request.Input, request.Location)
                    .Select(p => new Prediction(p.Description, p.PlaceId, p.Terms.Select(t => new Term(t)).ToList()))
                    .ToList();
                var status = predictions.Count > 0 ? Status.Ok : Status.ZeroResults;
                return Task.FromResult(new PlacesAutoCompleteResponse(status, predictions));
            }
        }

        /// <summary>Place id to its address.</summary>
        public sealed class DetailsApi
        {
            public Task<PlacesDetailsResponse> QueryAsync(PlacesDetailsRequest request)
            {
                if (request == null)
                    throw new ArgumentNullException(nameof(request));
                var place = PlaceBook.Find(request.PlaceId);
                var response = place == null
                    ? new PlacesDetailsResponse(Status.NotFound, null)
                    : new PlacesDetailsResponse(Status.Ok, new DetailsResult(place.AddressComponents));
                return Task.FromResult(response);
            }
        }
    }
}
