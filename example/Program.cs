// Does a Delphi caller's part: creates KAcMaansBD.KAcMaans, connects, logs in and makes each call once.
// Usage: mono Example.exe host port
using System;
using KAcMaansBD;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            KAcMaans kactus = new KAcMaans();
            // Host and port come straight from args, so both are required; Set_Appserver comes
            // before any other call, as in the tests' constructor.
            kactus.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            // ProgramLogin goes first because ServidorKactus faults every other call until a user
            // is set on the session; with ADMIN it answers 0 and echoes the name.
            Console.WriteLine("ProgramLogin: " + kactus.ProgramLogin(new object[] { "ADMIN" }, out datos, out error) + " " + Texto(datos));
            Console.WriteLine("Generic: " + kactus.Generic(new object[] { "uno", 2 }, out datos) + " " + Texto(datos));
            Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());
            kactus.ActualizarSalidas("NMCONTRA");
            Console.WriteLine("ActualizarSalidas: NMCONTRA");
            kactus.BuscarPathProgramaArreglo(new object[] { "NMCONTRA", "NMLIQUID" }, "", "U", "ADMIN", out datos);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));
            Console.WriteLine("GenerarRMT: " + kactus.GenerarRMT(new object[] { "RMT", "2026", "12" }));
            // The company must be set before EjecutarSQL, which ServidorKactus answers with that
            // company and the statement, so the line reads 0 420, SELECT * FROM BI_EMPLE.
            kactus.AsignaEmpresa(new object[] { "420" });
            Console.WriteLine("AsignaEmpresa: 420");
            Console.WriteLine("EjecutarSQL: " + kactus.EjecutarSQL(new object[] { "SELECT * FROM BI_EMPLE" }, out datos, out error) + " " + Texto(datos));

            object dueno = "dueno";
            object parametros = DBNull.Value;
            int cuenta;
            // The delta stored here under prvEmpleados is what the next AS_GetRecords reads back,
            // so its cast to byte[] prints 01-02-03 with a count of 1.
            Console.WriteLine("AS_ApplyUpdates: " + kactus.AS_ApplyUpdates("prvEmpleados", new byte[] { 1, 2, 3 }, 0, out cuenta, ref dueno) + " errores " + cuenta);
            object paquete = kactus.AS_GetRecords("prvEmpleados", -1, out cuenta, 0, "", ref parametros, ref dueno);
            Console.WriteLine("AS_GetRecords: " + BitConverter.ToString((byte[])paquete) + " registros " + cuenta);
            Console.WriteLine("AS_GetProviderNames: " + kactus.AS_GetProviderNames());
            Console.WriteLine("AS_GetParams: " + kactus.AS_GetParams("prvEmpleados", ref dueno));
            Console.WriteLine("AS_RowRequest: " + kactus.AS_RowRequest("prvEmpleados", "fila", 1, ref dueno));
            Console.WriteLine("AS_DataRequest: " + kactus.AS_DataRequest("prvEmpleados", new object[] { "a", "b" }));
            kactus.AS_Execute("prvCargos", "DELETE FROM BI_CARGO", ref parametros, ref dueno);
            // Listing the names again after AS_Execute shows prvCargos beside prvEmpleados, since
            // that call stores its command text under the provider name.
            Console.WriteLine("AS_Execute: " + kactus.AS_GetProviderNames());
            kactus.Dispose();
        }

        /// <summary>
        /// Joins an object[] result with commas, so {"uno", 2} prints as uno, 2; datos must hold an
        /// object[].
        /// </summary>
        private static string Texto(object datos)
        {
            return string.Join(", ", (object[])datos);
        }
    }
}
