// Plays the COM client's part: ClienteCom.exe host:port servicio usuario clave
using System;
using Kactus.GapsoBridge;

namespace ClienteCom
{
    class Program
    {
        static int Main(string[] args)
        {
            using (GapsoComBridge bridge = new GapsoComBridge())
            {
                // Both variables refer to the one bridge, so every call below shares its
                // connection and login.
                IGapsoComBridge gapso = bridge;
                Midas.IAppServer appServer = bridge;
                gapso.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // Login goes first because the later calls rely on the session it opens; a
                // non-zero result ends the program with exit code 1 before they run.
                int login = gapso.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + Texto(datos) + " " + error);
                if (login != 0)
                {
                    return 1;
                }
                Console.WriteLine("BuscarFechaServidor: " + gapso.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: " + Texto(appServer.AS_GetProviderNames()));
                int recsOut;
                // Params starts as DBNull.Value, which the tests show reaching the server as a
                // one-element array holding an empty string.
                object prms = DBNull.Value, ownerData = "";
                Console.WriteLine("AS_GetRecords: " + Texto(appServer.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, "select * from empleados", ref prms, ref ownerData)) + ", RecsOut " + recsOut);
                Console.WriteLine("EjecutarSQL: " + gapso.EjecutarSQL(new object[] { "update empleados set activo = 1", new object[] { "empresa", 1 } }, out datos, out error) + " " + Texto(datos));
                return 0;
            }
        }

        /// <summary>
        /// Prints arrays recursively in braces, so {"a", {1, 2}} becomes {a, {1, 2}}; other values
        /// go through Convert.ToString, which gives an empty string for null.
        /// </summary>
        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo != null ? "{" + string.Join(", ", Array.ConvertAll(arreglo, Texto)) + "}" : Convert.ToString(valor);
        }
    }
}
