// The COM client's part: logs in through KNmCentp, then calls each of its methods once.
namespace Example
{
    using System;
    using System.Text;
    using KNmCentpBD;

    public static class Program
    {
        // Usage: Example.exe ADDRESS PROJECT USER PASSWORD
        public static void Main(string[] args)
        {
            // Set_Appserver is called before any other member, as the tests also do, and names the
            // server address and the project that the later calls go to.
            var bridge = new KNmCentp();
            bridge.Set_Appserver(args[0], args[1]);
            var login = bridge.ProgramLogin(new object[] { args[2], args[3] }, out var user, out var error);
            Console.WriteLine("ProgramLogin: " + login + " " + Show(user) + " " + error);
            if (login != 0)
            {
                return;
            }

            object owner = "owner data";
            var updated = bridge.AS_ApplyUpdates("Employees", Encoding.UTF8.GetBytes("employee packet"), 0, out var errors, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + (updated is DBNull ? "null" : updated) + ", " + errors + " errors");
            // The tests show that a DBNull Params goes out as a one-element array holding an empty
            // string.
            object parameters = DBNull.Value;
            var packet = (byte[])bridge.AS_GetRecords("Employees", -1, out var records, 0, "", ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString(packet) + ", " + records + " record(s)");
            Console.WriteLine("AS_GetProviderNames: " + bridge.AS_GetProviderNames());
            Console.WriteLine("AS_GetParams: " + bridge.AS_GetParams("Employees", ref owner));
            Console.WriteLine("AS_RowRequest: " + bridge.AS_RowRequest("Employees", "row 1", 1, ref owner));
            Console.WriteLine("AS_DataRequest: " + bridge.AS_DataRequest("Employees", new object[] { "data request" }));
            bridge.AS_Execute("Employees", "DELETE FROM employees WHERE active = :active", ref parameters, ref owner);
            Console.WriteLine("AS_Execute: " + owner);

            Console.WriteLine("EjecutarSQL: " + bridge.EjecutarSQL(new object[] { "SELECT name FROM employees WHERE code = :code", "E01" }, out var rows, out error) + " " + Show(rows) + " " + error);
            Console.WriteLine("Generic: " + bridge.Generic(new object[] { "PRC_PAYROLL", "2026", "12" }, out var result) + " " + Show(result));
            Console.WriteLine("Divipol: " + bridge.Divipol(new object[] { "05", "001" }, out var places, out error) + " " + Show(places) + " " + error);
            Console.WriteLine("GenerarRMT: " + bridge.GenerarRMT(new object[] { "RMT", "2026" }));
            bridge.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", args[2], out var paths);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Show(paths));
            Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
            bridge.ActualizarSalidas("NM001");
            Console.WriteLine("ActualizarSalidas: done");
            bridge.AsignaEmpresa(new object[] { "1" });
            Console.WriteLine("AsignaEmpresa: done");
            // After Dispose, a further call fails with a COMException, so Dispose comes last.
            bridge.Dispose();
        }

        private static string Show(object value)
        {
            // An array is shown as its elements in braces, and any other value by its ToString.
            return value is object[] array ? "{" + string.Join(", ", array) + "}" : value.ToString();
        }
    }
}
