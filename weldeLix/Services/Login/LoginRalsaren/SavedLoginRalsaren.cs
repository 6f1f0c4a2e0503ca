/*
 * Saved login record that also carries the DO_UserAuth data returned by the server.
 */
using System;

using weldeLix.Models.DOs;

namespace weldeLix.Services.Login.LoginRalsaren
{
	public class SavedLoginRalsaren : SavedLogin
	{
		public DO_UserAuth UserAuth { get; set; }

		public SavedLoginRalsaren(string user, string pass, DateTime date) : base(user, pass, date)
		{
		}
	}
}
