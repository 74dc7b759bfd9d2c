using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Kactus.GapsoBridge;

namespace DordaZo.Tests
{
    // The stand-in Gapso server in its own process on a free loopback port.
    public class Servidor : IDisposable
    {
        public readonly string Direccion;
        public const string Servicio = "KBpGapso";
        readonly List<string> lineas = new List<string>();
        Process proceso;

        public Servidor()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // server process can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Direccion = "127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            lock (lineas)
            {
                // Clearing first makes the wait below match the new process's line, not the one
                // printed before a restart.
                lineas.Clear();
            }
            proceso = new Process();
            proceso.StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GapsoServer.exe") + "\" " + Direccion + " " + Servicio)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Output arrives on another thread, hence the lock; Data is null when the stream ends.
            proceso.OutputDataReceived += (s, e) => { lock (lineas) { lineas.Add(e.Data); } };
            proceso.Start();
            proceso.BeginOutputReadLine();
            Esperar("Escuchando");
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        // Waits until the server has printed a line that starts with the given text.
        public void Esperar(string inicio)
        {
            // Up to 200 checks 50 ms apart, about ten seconds, before a TimeoutException; all
            // lines collected since the last start count, not only new ones.
            for (int i = 0; i < 200; i++)
            {
                lock (lineas)
                {
                    if (lineas.Any(l => l != null && l.StartsWith(inicio)))
                    {
                        return;
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("El servidor no imprimió " + inicio);
        }

        public GapsoComBridge Conectar(string usuario = "admin", string clave = "secreto")
        {
            GapsoComBridge bridge = new GapsoComBridge();
            bridge.Set_Appserver(Direccion, Servicio);
            object datos;
            string error;
            bridge.ProgramLogin(new object[] { usuario, clave }, out datos, out error);
            return bridge;
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
