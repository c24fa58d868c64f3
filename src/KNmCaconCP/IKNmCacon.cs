/*
 * Declares the COM-visible interface, under a fixed GUID, that KNmCacon implements: setting the
 * server address, logging in, and passing untyped argument data to service operations that mostly
 * return an integer status or data through out parameters.
 */
using System;
using System.Runtime.InteropServices; 

namespace KNmCaconBD
{
    [ComVisible(true)]
    [Guid("D310771D-2884-4B50-BF26-4548C15B2104")]
    
    public interface IKNmCacon
    {
        void Set_Appserver(string pStServidor, string pStPuerto);

        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);

        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);

        int GenerarRMT(Object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
