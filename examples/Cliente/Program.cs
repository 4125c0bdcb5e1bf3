// Does the desktop client's part: creates KNmPrsagBD.KNmPrsag, logs in and makes a few calls.
// Usage: Cliente.exe <host> <port> <user> <password> [items...]
using System;
using System.Linq;
using KNmPrsagBD;

namespace Cliente
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var kactus = new KNmPrsag();
            kactus.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());
            kactus.Generic(args.Skip(4).ToArray<object>(), out datos);
            Console.WriteLine("Generic: " + string.Join(", ", (object[])datos));
            kactus.Dispose();
            return 0;
        }
    }
}
