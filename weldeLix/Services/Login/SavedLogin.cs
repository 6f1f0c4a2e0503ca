/*
 * Base saved-login record holding the user, password and login time. The Ralsaren and Servicios
 * configs pass DateTime.Now as the date.
 */
using System;

namespace weldeLix.Services.Login
{
    public class SavedLogin
    {
        public string User { get; set; }
        public string Pass { get; set; }
        public DateTime Date { get; set; }

        public SavedLogin(string user, string pass, DateTime date)
        {
            User = user;
            Pass = pass;
            Date = date;
        }
    }
}
