/*
 * Builds the login JSON from the user and password, the product name given at construction and the
 * current app version. A successful login is saved with that app version and the
 * DO_UserAuthServicios data.
 */
using System;
using System.Runtime.CompilerServices;

using weldeLix.Models.DOs;
using weldeLix.Services.AppVersion;
using Newtonsoft.Json;
using weldeLix.Tools;

namespace weldeLix.Services.Login.LoginServicios
{
	public class LoginConfigServicios : LoginConfig<DO_UserAuthServicios, SavedLoginServicios>
	{
		private readonly string _productName;

		public LoginConfigServicios(LoginCheckValidity loginCheckValidity, LoginOK loginOK, LoginError loginError, string productName) : base(loginCheckValidity, loginOK, loginError)
		{
			_productName = productName;
		}
		public override SavedLoginServicios GetDataToSave(DO_UserAuthServicios loginData)
        {
			return new SavedLoginServicios(user, pass, DateTime.Now)
			{
				AppVersion = AppVersionManager.Instance.AppVersion,
				UserAuthServicios = loginData,
			};
        }
		public override string GetJsonToSend(string user, string pass)
        {
			var loginSendPack = new LoginServiciosSendPackage
			{
				UserCode = user,
				UserPassword = pass,
				ProductName = _productName,
				ProductVersion = AppVersionManager.Instance.AppVersion,
			};
			// NullValueHandling.Ignore drops unset properties from the output. ProductEnviroment
			// is never assigned above, so its key is left out of the JSON entirely rather than
			// sent as null.
			var jsonSettings = new JsonSerializerSettings()
			{
				ContractResolver = new LowercaseContractResolver(),
				NullValueHandling = NullValueHandling.Ignore,
			};
			var json = JsonConvert.SerializeObject(loginSendPack, jsonSettings);

			return json;
        }
	}
}
