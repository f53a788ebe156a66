using System;

namespace GarmeVan.Core.Contracts
{
    /// <summary>
    /// The legacy kiosk host (COM object); its calls run on the COM thread.
    /// </summary>
    public interface IGarmeVanLegacy
    {
        bool HasGarmeVanObject { get; }

        dynamic GarmeVanObject { get; }

        T EvalOnCOMThread<T>(Func<T> function, object arg = null);

        void EvalOnCOMThreadAsync(Action action);

        string ExecuteScript(string script);

        bool HasObjectModelAccess(Uri url);
    }
}
