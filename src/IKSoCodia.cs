/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KSoCodia implements
 * alongside IAppServer. Apart from Set_Appserver, each method has a service operation of the same
 * name, with array data typed as plain object for COM.
 */
using System.Runtime.InteropServices;

namespace KSoCodiaBD
{
    [Guid("543B0F99-4D76-4C33-8158-E2D3C90813C0")]
    [ComVisible(true)]
    public interface IKSoCodia
    {
        void Set_Appserver(string valueA, string valueB);       
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        
    }
}
