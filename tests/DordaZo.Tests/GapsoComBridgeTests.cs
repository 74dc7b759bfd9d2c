using System;
using System.Runtime.InteropServices;
using Kactus.GapsoBridge;
using Xunit;

namespace DordaZo.Tests
{
    public class GapsoComBridgeTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;

        public GapsoComBridgeTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// The server rejects an empty password with result 1 and its message, then accepts a full
        /// pair and returns the user name with the input array's length, here {"admin", 2}.
        /// </summary>
        [Fact]
        public void ProgramLogin_DevuelveLosDatosDelServidorOSuRechazo()
        {
            using (GapsoComBridge bridge = new GapsoComBridge())
            {
                bridge.Set_Appserver(servidor.Direccion, Servidor.Servicio);
                object datos;
                string error;
                Assert.Equal(1, bridge.ProgramLogin(new object[] { "admin", "" }, out datos, out error));
                Assert.Equal("Usuario o clave vacíos", error);
                Assert.Equal(0, bridge.ProgramLogin(new object[] { "admin", "secreto" }, out datos, out error));
                Assert.Equal(new object[] { "admin", 2 }, datos);
            }
        }

        /// <summary>
        /// AS_GetProviderNames gives the last segment of the server's endpoint address, which is
        /// the service name; the other calls echo their arguments back in arrays.
        /// </summary>
        [Fact]
        public void LecturaDeProveedores_LlegaAlServidor()
        {
            using (GapsoComBridge bridge = servidor.Conectar())
            {
                Midas.IAppServer appServer = bridge;
                Assert.Equal(Servidor.Servicio, appServer.AS_GetProviderNames());
                object ownerData = "dueño";
                Assert.Equal(new object[] { "dspNomina", "dueño" }, appServer.AS_GetParams("dspNomina", ref ownerData));
                int recsOut;
                object prms = new object[] { "codigo", new object[] { 7, "x" } };
                object registros = appServer.AS_GetRecords("dspNomina", 5, out recsOut, 0, "select 1", ref prms, ref ownerData);
                Assert.Equal(new object[] { "dspNomina", "select 1", new object[] { "codigo", new object[] { 7, "x" } } }, registros);
                Assert.Equal(5, recsOut);
                // The server leaves Params unchanged, yet the test expects the bridge to hand back
                // an empty string through the ref argument after AS_GetRecords.
                Assert.Equal("", prms);
                Assert.Equal(new object[] { "dspNomina", new object[] { 3 }, 2 }, appServer.AS_RowRequest("dspNomina", new object[] { 3 }, 2, ref ownerData));
                Assert.Equal(new object[] { "a", 1 }, appServer.AS_DataRequest("dspNomina", new object[] { "a", 1 }));
            }
        }

        /// <summary>
        /// A null CommandText is expected to reach the server as an empty string and a DBNull.Value
        /// array argument as {""}, so Generic sees an array of length 1.
        /// </summary>
        [Fact]
        public void ValoresNulosDelCliente_SeEnvianVacios()
        {
            using (GapsoComBridge bridge = servidor.Conectar())
            {
                int recsOut;
                object prms = DBNull.Value, ownerData = "";
                Assert.Equal(new object[] { "dspVacio", "", new object[] { "" } }, bridge.AS_GetRecords("dspVacio", 1, out recsOut, 0, null, ref prms, ref ownerData));
                Assert.Equal("", prms);
                Assert.Equal(new object[] { "" }, bridge.AS_DataRequest("dspVacio", DBNull.Value));
                object salida;
                Assert.Equal(1, bridge.Generic(DBNull.Value, out salida));
                Assert.Equal(new object[] { "" }, salida);
            }
        }

        [Fact]
        public void EscrituraDeProveedores_LlegaAlServidor()
        {
            using (GapsoComBridge bridge = servidor.Conectar())
            {
                int errores;
                object ownerData = "";
                Assert.Equal(new object[] { "d1", "d2" }, bridge.AS_ApplyUpdates("dspEscritura", new object[] { "d1", "d2" }, 0, out errores, ref ownerData));
                Assert.Equal(2, errores);
                // A null Delta comes back from the server as null, which the bridge is expected to
                // return as DBNull.Value.
                Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("dspEscritura", null, 0, out errores, ref ownerData));
                object prms = new object[] { 9 };
                bridge.AS_Execute("dspEscritura", "delete from t", ref prms, ref ownerData);
                // AS_Execute returns nothing, so the test waits for the server's printed line; the
                // empty item after the last comma is the empty OwnerData.
                servidor.Esperar("AS_Execute{dspEscritura, delete from t, {9}, }");
            }
        }

        [Fact]
        public void LlamadasGenerales_DevuelvenLoQueCalculaElServidor()
        {
            using (GapsoComBridge bridge = servidor.Conectar())
            {
                IGapsoComBridge gapso = bridge;
                object salida;
                string error;
                Assert.Equal(2, gapso.EjecutarSQL(new object[] { "select 1", new object[] { "p", 2 } }, out salida, out error));
                Assert.Equal(new object[] { "select 1", new object[] { "p", 2 } }, salida);
                Assert.Equal(3, gapso.Generic(new object[] { "op", 1, 2 }, out salida));
                Assert.Equal(new object[] { "op", 1, 2 }, salida);
                // The server runs on the same machine, so its clock is expected within a minute of
                // the test's.
                Assert.InRange(gapso.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                gapso.BuscarPathProgramaArreglo(new object[] { "KNmNomin", "KBpBasic" }, "-p", "A", "u1", out salida);
                Assert.Equal(new object[] { "A/u1/KNmNomin -p", "A/u1/KBpBasic -p" }, salida);
                gapso.ActualizarSalidas("KNmNomin");
                servidor.Esperar("ActualizarSalidas{KNmNomin}");
                gapso.AsignaEmpresa(new object[] { "EMP07" });
                // The array was sent as one argument, hence the double braces in the printed line.
                servidor.Esperar("AsignaEmpresa{{EMP07}}");
                Assert.Equal(2, gapso.GenerarRMT(new object[] { 2026, 11 }));
                Assert.Equal(3, gapso.PNmCalRango(new object[] { 5, 1.5, 9 }, out salida, out error));
                // PNmCalRango returns the count of values and their minimum and maximum as
                // doubles: 5, 1.5 and 9 give 3 and {1.5, 9.0}.
                Assert.Equal(new object[] { 1.5, 9.0 }, salida);
            }
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            // This bridge never calls ProgramLogin, so its server session is not logged in and the
            // server raises a fault, whose text the test expects as the COMException message.
            using (GapsoComBridge bridge = new GapsoComBridge())
            {
                bridge.Set_Appserver(servidor.Direccion, Servidor.Servicio);
                COMException ex = Assert.Throws<COMException>(() => bridge.GenerarRMT(new object[] { 1 }));
                Assert.Equal("Sesión sin ingreso: GenerarRMT requiere ProgramLogin", ex.Message);
            }
        }

        [Fact]
        public void Dispose_CierraLaConexion()
        {
            // After Dispose, a further call is expected to fail with COMException rather than
            // reach the server.
            GapsoComBridge bridge = servidor.Conectar();
            bridge.Dispose();
            object salida;
            string error;
            Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
        }
    }
}
