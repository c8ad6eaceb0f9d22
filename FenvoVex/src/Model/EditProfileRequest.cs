/*
 * Request data carrying a user's first name, last name and country.
 */
namespace FenvoVex.Model
{
    public class EditProfileRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Country { get; set; }
    }
}
