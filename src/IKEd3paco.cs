/*
 * Declares the COM interface that KEd3paco implements, with arrays and outputs passed as object so
 * that COM variants can marshal through it.
 */
using System;
using System.Runtime.InteropServices;

namespace KEd3pacoBD
{
    /// <summary>
    /// COM clients compiled against this interface bind to its fixed Guid and member order, so
    /// changing either breaks them.
    /// </summary>
    [ComVisible(true)]
    [Guid("DAD2C500-0FCF-45E7-892D-A63E8B0F30C1")]
    public interface IKEd3paco
    {
        void Set_Appserver(string pStServidor, string pStPuerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int Progreso(object pDataIn, out object pDataOut, out string pStError);

        int Procesar(object pDataIn, out object pDataOut, out string pStError);
    }
}
