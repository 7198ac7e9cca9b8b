// Stand-in for the Midas (DataSnap) type library: the COM interface of the data-access library that
// the desktop client calls, which no registry serves. It holds only the members KNmPsupe implements,
// and the library compiles it in as an embedded interop type would be.
using System;

namespace Midas
{
    /// <summary>
    /// The provider calls of the Midas application server interface.
    /// </summary>
    public interface IAppServer
    {
        object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData);
        object AS_DataRequest(String ProviderName, object Data);
        object AS_GetProviderNames();
        object AS_GetParams(String ProviderName, ref object OwnerData);
        object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData);
        void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData);
    }
}
