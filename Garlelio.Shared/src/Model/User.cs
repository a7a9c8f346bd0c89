/*
 * Holds a user's profile: email, name, profile picture, admin and project-manager flags, status
 * text and Settings.
 */
using System;

using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class User : BaseModel
    {
        public string email { get; set; }
        public bool isAdmin { get; set; }
        public bool isProjectManager { get; set; }
        public string name { get; set; }
        public string profilePicture { get; set; }
        public Settings settings { get; set; }

        public string status { get; set; }
    }
}
