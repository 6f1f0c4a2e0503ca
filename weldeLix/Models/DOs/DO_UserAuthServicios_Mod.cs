/*
 * Shapes a user record for the services API together with per-service checklists; no JsonProperty
 * attributes appear, so Json.NET reads and writes these properties under their C# names.
 */
using System;
using System.Collections.Generic;

namespace weldeLix.Models.DOs {
    public class DO_UserAuthServicios_Mod {
        public DO_UserAuthServicios_Mod() {
        }
        public String UserUid { get; set; }
        public String UserName { get; set; }
        public String UserSurname { get; set; }
        public String UserAlias { get; set; }
        public String UserMail { get; set; }
        public String OrganizationUid { get; set; }
        public Services Services { get; set; }
    }

    public class Server {
        public String ServiceWeb { get; set; }
        public String ServiceCore { get; set; }
    }

    /// <summary>
    /// A Checklist ties one service and contract to the profiles, servers and functionalities
    /// chosen for it; each Server carries a ServiceWeb and a ServiceCore string.
    /// </summary>
    public class Checklist {
        public List<String> Profiles { get; set; }
        public List<Server> Servers { get; set; }
        public String ServiceUid { get; set; }
        public String ContractUid { get; set; }
        public List<String> Functionalities { get; set; }
    }
}
