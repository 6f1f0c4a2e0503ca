/*
 * Same shape as SavedLoginServicios, but it holds DO_UserAuthServicios_Mod data. It derives
 * straight from SavedLogin, so the two types cannot be cast to each other.
 */
using weldeLix.Models.DOs;
using weldeLix.Services.Login;
using System;

namespace weldeLix.Services.Login.LoginServicios
{
	public class SavedLoginServicios_Mod : SavedLogin
	{
		public string AppVersion { get; set; }
		public string Environment { get; set; }
		public DO_UserAuthServicios_Mod UserAuthServicios { get; set; }

		public SavedLoginServicios_Mod(string user, string pass, DateTime date) : base(user, pass, date)
		{
		}
	}
}
