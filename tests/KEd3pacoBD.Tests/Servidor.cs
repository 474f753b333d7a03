using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KEd3pacoBD.Tests
{
    /// <summary>
    /// Starts the stand-in application server with mono on a free loopback port, and ends it by its
    /// process id.
    /// </summary>
    public class Servidor : IDisposable
    {
        public int Puerto { get; }

        Process proceso;

        public Servidor() : this(PuertoLibre())
        {
        }

        internal Servidor(int puerto)
        {
            Puerto = puerto;
            proceso = Process.Start(new ProcessStartInfo("mono",
                Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe") + " " + puerto)
            {
                RedirectStandardOutput = true
            });
            string linea = proceso.StandardOutput.ReadLine();
            if (linea == null || !linea.Contains("escuchando"))
                throw new InvalidOperationException("AppServer did not start: " + linea);
        }

        static int PuertoLibre()
        {
            TcpListener oyente = new TcpListener(IPAddress.Loopback, 0);
            oyente.Start();
            int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
            oyente.Stop();
            return puerto;
        }

        /// <summary>
        /// A library object connected and logged in as the COM client does it.
        /// </summary>
        public KEd3paco Conectar()
        {
            KEd3paco ed3paco = new KEd3paco();
            ed3paco.Set_Appserver("localhost", Puerto.ToString());
            object datos;
            string error;
            ed3paco.ProgramLogin(new object[] { "usuario", "clave" }, out datos, out error);
            return ed3paco;
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
