/*
 * Maps a user payload from a services API onto properties with Json.NET, renaming the snake_case
 * fields through JsonProperty; profiles_data becomes a list of Modulo entries, each linking a
 * profile to a module. It does not derive from DO, so it has no DeepClone.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace weldeLix.Models.DOs {
    public class DO_UserAuthServicios {
        public DO_UserAuthServicios() {
        }

        public class Modulo {
            [JsonProperty("module_profile_uid")]
            public String ProfileUid { get; set; }
            [JsonProperty("profile_name")]
            public String ProfileName { get; set; }
            [JsonProperty("profile_description")]
            public String ProfileDescription { get; set; }
            [JsonProperty("module_profile_code")]
            public String ProfileCode { get; set; }
            [JsonProperty("module_uid")]
            public String ModuleUid { get; set; }
        }

        [JsonProperty("user_uid")]
        public String UserUid { get; set; }
        [JsonProperty("user_name")]
        public String Name { get; set; }
        [JsonProperty("user_surname")]
        public String Surname { get; set; }
        [JsonProperty("user_email")]
        public String Email { get; set; }
        [JsonProperty("user_description")]
        public String Description { get; set; }
        [JsonProperty("user_code")]
        public String Code { get; set; }
        [JsonProperty("organization_uid")]
        public String OrganizationUid { get; set; }
        [JsonProperty("profiles_data")]
        public List<Modulo> ProfilesData { get; set; }
        [JsonProperty("organization_name")]
        public String OrganizationName { get; set; }
        [JsonProperty("organization_description")]
        public String OrganizationDescription { get; set; }
        [JsonProperty("organization_code")]
        public String OrganizationCode { get; set; }
        /// <summary>
        /// With no JsonProperty, Json.NET matches this property by its own name, so the payload
        /// needs an Ottoken field, matched without regard to case when reading, for it to be
        /// filled.
        /// </summary>
        public String Ottoken { get; set; }

    }
}
