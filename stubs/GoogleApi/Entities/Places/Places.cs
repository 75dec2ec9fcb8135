// Stand-in for GoogleApi's places entities (assembly GoogleApi), written from this app's callers in
// BookingWherePageViewModel: new PlacesAutoCompleteRequest { Input, Key, Location, Radius }, the
// response's Status and Predictions { Description, PlaceId, Terms { Value } } (Prediction and Term
// are named in full there), new PlacesDetailsRequest { PlaceId, Key } and the details response's
// Result.AddressComponents.
using System.Collections.Generic;
using GoogleApi.Entities.Common;
using GoogleApi.Entities.Common.Enums;
using GoogleApi.Entities.Places.Common;
using Newtonsoft.Json;

namespace GoogleApi.Entities.Places.Common
{
    public class Prediction
    {
        [JsonConstructor]
        internal Prediction()
        {
        }

        internal Prediction(string description, string placeId, IEnumerable<Term> terms)
        {
            Description = description;
            PlaceId = placeId;
            Terms = terms;
        }

        [JsonProperty("description")]
        public string Description { get; internal set; }

        [JsonProperty("place_id")]
        public string PlaceId { get; internal set; }

        [JsonProperty("terms")]
        public IEnumerable<Term> Terms { get; internal set; } = new Term[0];
    }

    public class Term
    {
        [JsonConstructor]
        internal Term()
        {
        }

        internal Term(string value)
        {
            Value = value;
        }

        [JsonProperty("value")]
        public string Value { get; internal set; }
    }
}

namespace GoogleApi.Entities.Places.AutoComplete.Request
{
    public class PlacesAutoCompleteRequest
    {
        public string Input { get; set; }

        /// <summary>Accepted and not checked.</summary>
        public string Key { get; set; }

        /// <summary>When given, the suggestions nearest to it come first.</summary>
        public Coordinate Location { get; set; }

        /// <summary>Metres around Location. It biases and does not restrict, as ordering by
        /// distance already puts the places inside it first.</summary>
        public double? Radius { get; set; }
    }
}

namespace GoogleApi.Entities.Places.AutoComplete.Response
{
    public class PlacesAutoCompleteResponse
    {
        [JsonConstructor]
        internal PlacesAutoCompleteResponse()
        {
        }

        internal PlacesAutoCompleteResponse(Status status, IEnumerable<Prediction> predictions)
        {
            Status = status;
            Predictions = predictions;
        }

        [JsonProperty("status")]
        public Status Status { get; internal set; }

        [JsonProperty("predictions")]
        public IEnumerable<Prediction> Predictions { get; internal set; } = new Prediction[0];
    }
}

namespace GoogleApi.Entities.Places.Details.Request
{
    public class PlacesDetailsRequest
    {
        public string PlaceId { get; set; }

        /// <summary>Accepted and not checked.</summary>
        public string Key { get; set; }
    }
}

namespace GoogleApi.Entities.Places.Details.Response
{
    public class PlacesDetailsResponse
    {
        [JsonConstructor]
        internal PlacesDetailsResponse()
        {
        }

        internal PlacesDetailsResponse(Status status, DetailsResult result)
        {
            Status = status;
            Result = result;
        }

        [JsonProperty("status")]
        public Status Status { get; internal set; }

        /// <summary>Null when the place id is unknown (Status NotFound).</summary>
        [JsonProperty("result")]
        public DetailsResult Result { get; internal set; }
    }

    public class DetailsResult
    {
        [JsonConstructor]
        internal DetailsResult()
        {
        }

        internal DetailsResult(IEnumerable<AddressComponent> addressComponents)
        {
            AddressComponents = addressComponents;
        }

        [JsonProperty("address_components")]
        public IEnumerable<AddressComponent> AddressComponents { get; internal set; } = new AddressComponent[0];
    }
}
