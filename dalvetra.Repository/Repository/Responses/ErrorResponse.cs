/*
 * Wraps a single error message in an object whose only property is Error.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace dalvetra.Repository.Responses
{
    public class ErrorResponse
    {

        public ErrorResponse(string errorMessage) 
        {
            this.Error = errorMessage;
        }

        public string Error { get; set; }
    }
}
