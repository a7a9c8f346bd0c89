/*
 * Carries a user's id, name, email and settings; the second constructor copies these four values
 * from a User and throws on a null user.
 */
namespace Garlelio.Shared.Model
{
    public class UpdateUserSettingsRequest
    {
        public string id { get; set; }

        public string name { get; set; }

        public string email { get; set; }

        public Settings settings { get; set; }

        public UpdateUserSettingsRequest()
        { }

        public UpdateUserSettingsRequest(User user)
        {
            id = user.id;
            name = user.name;
            email = user.email;
            settings = user.settings;
        }
    }
}
