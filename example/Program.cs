using System;
using System.Linq;
using KEd3pacoBD;

namespace Ejemplo
{
    /// <summary>
    /// Hace la parte del cliente COM: crea KEd3paco, se conecta, ingresa y ejecuta cada sentencia.
    /// Uso: servidor puerto usuario clave [sentencia ...]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            KEd3paco ed3paco = new KEd3paco();
            ed3paco.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            Console.WriteLine("ProgramLogin: " + ed3paco.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) + " " + error);

            foreach (string sentencia in args.Skip(4))
            {
                Console.WriteLine("EjecutarSQL: " + ed3paco.EjecutarSQL(new object[] { sentencia }, out datos, out error) + " " + error);
                foreach (object[] fila in (object[])datos)
                    Console.WriteLine(string.Join("|", fila));
            }

            Console.WriteLine("BuscarFechaServidor: " + ed3paco.BuscarFechaServidor());
            ed3paco.Dispose();
        }
    }
}
