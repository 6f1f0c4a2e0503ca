/*
 * Request body for the Servicios login. LoginConfigServicios fills every property except
 * ProductEnviroment, which is therefore left out when null values are ignored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Runtime.CompilerServices;

namespace weldeLix.Services.Login.LoginServicios
{
	public class LoginServiciosSendPackage
	{
		[JsonProperty("user_code")]
		public string UserCode { get; set; }

		[JsonProperty("user_password")]
		public string UserPassword { get; set; }
		
		[JsonProperty("product_name")]
		public string ProductName { get; set; }
		
		[JsonProperty("product_version")]
		public string ProductVersion { get; set; }
		
		[JsonProperty("product_enviroment")]
		public string ProductEnviroment { get; set; }
	}
}
