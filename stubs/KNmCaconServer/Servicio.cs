// Stand-in for the Kactus application server's service: one instance a connection (the contract
// is sessionful) with its user and company; answers are computed from what it is sent, and the
// providers' tables live in the Servidor's memory. Any non-empty user and password log in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using KNmCaconBD.ServiceReference;

namespace KNmCaconServer
{
    public class Servicio : IKNmCaconWCF
    {
        readonly Servidor servidor;
        public string Usuario;
        public string Empresa;

        public Servicio(Servidor servidor) { this.servidor = servidor; }

        List<object[]> Tabla(string ProviderName)
        {
            if (!servidor.Tablas.TryGetValue(ProviderName, out List<object[]> filas))
                throw new InvalidOperationException("El proveedor " + ProviderName + " no existe");
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object[] delta = (object[])Delta;
            if (!servidor.Tablas.ContainsKey(ProviderName))
                servidor.Tablas[ProviderName] = new List<object[]>();
            servidor.Tablas[ProviderName].AddRange(delta.OfType<object[]>());
            object[] errores = delta.Where(d => !(d is object[])).ToArray();
            ErrorCount = errores.Length;
            return errores.Length == 0 ? null : errores;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Tabla(ProviderName).Take(Count == -1 ? int.MaxValue : Count).ToArray<object>();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data) { return Data; }

        public object AS_GetProviderNames() { return servidor.Tablas.Keys.ToArray<object>(); }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            servidor.Parametros.TryGetValue(ProviderName, out object parametros);
            return parametros;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Tabla(ProviderName).FirstOrDefault(f => f.Length > 0 && Equals(f[0], Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            servidor.Parametros[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            if (usuario == "" || Convert.ToString(pDataIN.ElementAtOrDefault(1)) == "")
            {
                pDataOUT = new object[0];
                pStError = "Falta el usuario o la contraseña";
                return 1;
            }
            Usuario = usuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() { return DateTime.Now; }

        public void ActualizarSalidas(string pStCodProg)
        {
            servidor.Log.WriteLine(Usuario + " salió del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN) { return pDataIN.Length; }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = Convert.ToString(pDataIN[0]);
            servidor.Log.WriteLine(Usuario + " trabaja en la empresa " + Empresa);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sentencia = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            Match select = Regex.Match(sentencia, @"^\s*SELECT\s+\*\s+FROM\s+(\S+)\s*$", RegexOptions.IgnoreCase);
            if (select.Success && servidor.Tablas.TryGetValue(select.Groups[1].Value, out List<object[]> filas))
            {
                pDataOUT = filas.ToArray<object>();
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "No se pudo ejecutar: " + sentencia;
            return 1;
        }
    }
}
