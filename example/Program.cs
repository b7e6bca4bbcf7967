// Does the desktop application's part: creates KNmDifin (by ProgId under COM), points it at the
// application server, logs in, and makes one call of each job, printing each result.
// Usage: Host.exe host:port service user
using System;
using KNmDifinBD;

namespace Host
{
    public class Program
    {
        /// <summary>
        /// Formats a result for the console: an object[] becomes its items in braces, e.g. { uno, 2
        /// }, and anything else goes through Convert.ToString, so null prints as an empty string.
        /// </summary>
        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{ " + string.Join(", ", arreglo) + " }";
        }

        /// <summary>
        /// Expects three arguments: the server's host:port, the service name and the user. Fewer
        /// throw IndexOutOfRangeException at the first index that is missing.
        /// </summary>
        public static void Main(string[] args)
        {
            KNmDifin servidor = new KNmDifin();
            servidor.Set_Appserver(args[0], args[1]);
            object salida;
            string error;
            // The user from args[2] is the only login datum sent, and it is passed again as the
            // user code to BuscarPathProgramaArreglo.
            int resultado = servidor.ProgramLogin(new object[] { args[2] }, out salida, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + Texto(salida) + " " + error);

            resultado = servidor.Generic(new object[] { "uno", 2 }, out salida);
            Console.WriteLine("Generic: " + resultado + " " + Texto(salida));
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            // AsignaEmpresa returns nothing, so only the company code that was sent is printed.
            servidor.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("AsignaEmpresa: 01");
            resultado = servidor.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error);
            Console.WriteLine("EjecutarSQL: " + resultado + " " + Texto(salida) + " " + error);
            servidor.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/p", "A", args[2], out salida);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(salida));
            servidor.ActualizarSalidas("NM001");
            Console.WriteLine("ActualizarSalidas: NM001");
            Console.WriteLine("GenerarRMT: " + servidor.GenerarRMT(new object[] { "a", "b", "c" }));

            int errores;
            // dueno goes by ref to every MIDAS call below and carries whatever each call leaves in
            // it.
            object dueno = "";
            Console.WriteLine("AS_ApplyUpdates: " + Texto(servidor.AS_ApplyUpdates("Empleados", "fila1", 0, out errores, ref dueno)) + " errores " + errores);
            Console.WriteLine("AS_GetProviderNames: " + servidor.AS_GetProviderNames());
            Console.WriteLine("AS_GetParams: " + servidor.AS_GetParams("Empleados", ref dueno));
            int filas;
            object parametros = "X";
            Console.WriteLine("AS_GetRecords: " + servidor.AS_GetRecords("Empleados", 10, out filas, 0, "SELECT *", ref parametros, ref dueno) + " filas " + filas);
            Console.WriteLine("AS_RowRequest: " + servidor.AS_RowRequest("Empleados", "fila1", 0, ref dueno));
            Console.WriteLine("AS_DataRequest: " + servidor.AS_DataRequest("Empleados", new object[] { "dato" }));
            // Set again because AS_GetRecords may have rewritten it through ref. AS_Execute then
            // writes its result back into it, and the next line prints that result.
            parametros = "P";
            servidor.AS_Execute("Empleados", "UPDATE", ref parametros, ref dueno);
            Console.WriteLine("AS_Execute: " + parametros);
            // Once disposed, further calls on servidor are expected to fail with COMException, so
            // this comes last.
            servidor.Dispose();
        }
    }
}
