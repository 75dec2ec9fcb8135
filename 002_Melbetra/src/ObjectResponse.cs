/*
 * Result of a call: a success flag and a string payload.
 */
namespace Melbetra
{
    public class ObjectResponse
    {
        public bool Success { get; set; }

        public string Payload { get; set; }
    }
}
