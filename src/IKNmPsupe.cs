/*
 * Declares the COM-visible contract for the service client: channel setup, a login, a general
 * request and several specific server operations, most passing data as untyped objects that the
 * implementing class casts to object arrays.
 */
using System;
using System.Runtime.InteropServices;


namespace KNmPsupeBD
{
    [ComVisible(true), Guid("E6573F4A-7CB7-4989-9802-0F4DFD0C30D3")]

    public interface IKNmPsupe
    {
        void Set_Appserver(String valueA, String valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        Int32 GenerarRMT(Object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
