/*
 * Fields of a Facebook user profile: full name, first name, last name, id and email.
 */
namespace Melbetra
{
    public class FacebookProfile
    {
        public string Name { get; set; }
        public string First_Name { get; set; }
        public string Last_Name { get; set; }
        public string Id { get; set; }
        public string Email { get; set; }
    }
}
