/*
 * Carries an operation outcome; the two-argument constructor puts the message in SuccessMessage or
 * ErrorMessage according to the flag and leaves the other property null.
 */
namespace dalvetra.Responses
{
    using MongoDB.Bson.Serialization.Attributes;

    public class DalveTraResponse
    {
        public DalveTraResponse()
        { }

        public DalveTraResponse(bool success, string message)
        {
            this.Success = success;

            if (success)
            {
                this.SuccessMessage = message;
            }
            else
            {
                this.ErrorMessage = message;
            }
        }

        public bool Success { get; set; }
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }
    }
}
