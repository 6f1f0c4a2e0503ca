/*
 * Specializes the generic login configuration for DO_UserAuth server data: a successful login is
 * stored as a SavedLoginRalsaren stamped with the local time. Before the validity check runs, the
 * parsed server response is filled with the user.
 */
using System;

using weldeLix.Models.DOs;
using System.Threading.Tasks;

namespace weldeLix.Services.Login.LoginRalsaren
{
	public class LoginConfigRalsaren : LoginConfig<DO_UserAuth, SavedLoginRalsaren>
	{
		public LoginConfigRalsaren(LoginCheckValidity loginCheckValidity, LoginOK loginOK, LoginError loginError) : base(loginCheckValidity, loginOK, loginError)
		{
		}

        public override SavedLoginRalsaren GetDataToSave(DO_UserAuth loginData)
        {
			return new SavedLoginRalsaren(user, pass, DateTime.Now)
			{
				UserAuth = loginData,
			};
        }

        public override string GetJsonToSend(string user, string pass)
        {
			// Ya no es necesario.
			return "";
        }

        public override Task<(bool isValid, string errorMessage)> CheckUserValidity()
        {
			// Set before calling the base check, so the value is in place while that check runs.
			parsedServerResponse.CodDirectorioActivo = user;
            return base.CheckUserValidity();
        }
    }
}
