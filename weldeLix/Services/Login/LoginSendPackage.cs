/*
 * Login request body that maps user, password and product details to fixed JSON keys through
 * Newtonsoft attributes.
 */
using weldeLix.Tools;
using Newtonsoft.Json;

namespace weldeLix.Services.Login
{
    public class LoginSendPackage
    {
        [JsonProperty("user_uid")]
        public string User { get; set; }

        [JsonProperty("password")]
        public string Pass { get; set; }

        [JsonProperty("product_version")]
        public string Version { get; set; }

        [JsonProperty("product_environment")]
        public string Environment { get; set; }

        [JsonProperty("product_name")]
        public string AppName { get; set; }

        /// <summary>
        /// This property has no JsonProperty name, so its key follows the serializer's default
        /// naming. It starts as true and is written through JsonBooleanConverter.
        /// </summary>
        [JsonConverter(typeof(JsonBooleanConverter))]
        public bool Consent { get; set; } = true;


        /// <summary>
        /// The app name comes first, before user and password, so positional string arguments must
        /// keep this order.
        /// </summary>
        public LoginSendPackage(string appname, string user, string pass, string version, string environment)
        {
            AppName = appname;
            User = user;
            Pass = pass;
            Version = version;
            Environment = environment;
        }
    }


}
