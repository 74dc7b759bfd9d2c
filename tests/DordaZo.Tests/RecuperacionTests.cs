/*
 * Checks how a bridge recovers once the server process restarts and its session is gone. The
 * bridge is expected to log in again with the credentials of its last ProgramLogin and repeat the
 * interrupted call, or, when that login is rejected, to raise the login's error text as a
 * COMException.
 */
using System;
using System.Runtime.InteropServices;
using Kactus.GapsoBridge;
using Xunit;

namespace DordaZo.Tests
{
    // Each test kills the server's process and starts it again, which drops the bridge's session.
    public class RecuperacionTests
    {
        [Fact]
        public void TrasPerderLaSesion_IngresaDeNuevoYRepiteLaLlamada()
        {
            using (Servidor servidor = new Servidor())
            using (GapsoComBridge bridge = servidor.Conectar())
            {
                object salida, ownerData = "", prms = new object[] { "p" };
                string error;
                int numero;
                Func<object>[] llamadas =
                {
                    () => bridge.EjecutarSQL(new object[] { "select 2" }, out salida, out error),
                    () => bridge.AS_GetRecords("dspR", 4, out numero, 0, "q", ref prms, ref ownerData),
                    () => bridge.AS_ApplyUpdates("dspR", new object[] { "d" }, 0, out numero, ref ownerData)
                };
                // Each expected value matches the call at the same index: EjecutarSQL returns its
                // one-element input's length, and the other two echo what they sent.
                object[] esperado = { 1, new object[] { "dspR", "q", new object[] { "p" } }, new object[] { "d" } };
                for (int i = 0; i < llamadas.Length; i++)
                {
                    // The restart comes before every call, so each of the three has to recover on
                    // its own.
                    servidor.Reiniciar();
                    Assert.Equal(esperado[i], llamadas[i]());
                }
            }
        }

        [Fact]
        public void TrasPerderLaSesion_ElIngresoRechazadoLlegaComoCOMException()
        {
            using (Servidor servidor = new Servidor())
            using (GapsoComBridge bridge = servidor.Conectar())
            {
                object salida;
                string error;
                // This rejected login replaces the admin/secreto pair from Conectar, so the
                // bridge's login after the restart uses the empty password.
                bridge.ProgramLogin(new object[] { "admin", "" }, out salida, out error);
                servidor.Reiniciar();
                COMException ex = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "select 3" }, out salida, out error));
                Assert.Equal("Usuario o clave vacíos", ex.Message);
            }
        }
    }
}
