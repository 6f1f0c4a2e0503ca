/*
 * Saved login record for the Servicios variant. It adds the app version at login time, an
 * environment string and the DO_UserAuthServicios data.
 */
using weldeLix.Models.DOs;
using weldeLix.Services.Login;
using System;

namespace weldeLix.Services.Login.LoginServicios
{
	public class SavedLoginServicios : SavedLogin
	{
		public string AppVersion { get; set; }
		public string Environment { get; set; }
		public DO_UserAuthServicios UserAuthServicios { get; set; }

		public SavedLoginServicios(string user, string pass, DateTime date) : base(user, pass, date)
		{
		}
	}
}
