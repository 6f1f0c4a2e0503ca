/*
 * Holds a signed-in user's account data, language and the modules with the role held in each; as a
 * DO it can be deep-cloned, which gives the copy its own Modulos list while sharing the Modulo
 * entries.
 */
using System;
using System.Collections.Generic;

namespace weldeLix.Models.DOs {
    public class DO_UserAuth : DO{
        public String CodOperarioMaximo { get; set; }
        public String CodDirectorioActivo { get; set; }
        public String CodOperarioPrisma { get; set; }
        public String FechaExpiracionPass { get; set; }
        public String Lng { get; set; }
        public List<Modulo> Modulos { get; set; }
        public String NombreUsuario { get; set; }
        public String Password { get; set; }
        public class Modulo {
            public String CodigoModulo { get; set; }
            public String CodigoRol { get; set; }
            public String NombreModulo { get; set; }
            public String NombreRol { get; set; }
        }
    }
}
