// Plays the part of the desktop client that creates KNmCaconBD.KNmCacon through COM and calls it
// as its Midas application server:
// dotnet run --project examples/KNmCaconClient -- HOST PORT USER PASSWORD PROVIDER VALUE...
using System;
using System.Linq;
using KNmCaconBD;

// Plays the COM client: KNmCacon is created directly and pointed at the application server before
// any call.
KNmCacon servidor = new KNmCacon();
servidor.Set_Appserver(args[0], args[1]);
// A result of 1 means the login was refused, and the server's reason comes back in error.
if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error) == 1)
{
    Console.WriteLine(error);
    return 1;
}
Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());

object owner = null;
// The values after PROVIDER make one row, and the outer array is the delta holding that single
// row.
servidor.AS_ApplyUpdates(args[4], new object[] { args.Skip(5).ToArray<object>() }, 0, out int errores, ref owner);
object parametros = DBNull.Value;
object filas = servidor.AS_GetRecords(args[4], -1, out int recsOut, 0, "", ref parametros, ref owner);
Console.WriteLine("RecsOut: " + recsOut);
foreach (object[] fila in (object[])filas)
    Console.WriteLine(string.Join(" | ", fila));
servidor.Dispose();
return 0;
