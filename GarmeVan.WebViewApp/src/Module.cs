using Microsoft.Practices.Unity;
using GarmeVan.Base.Contracts;

namespace GarmeVan.WebViewApp
{
    /// <summary>
    /// The WebViewApp's entry in the module list; it registers nothing: WebViewAppModule builds its
    /// parts itself when it starts.
    /// </summary>
    public class Module : IModule
    {
        private static IModule module;

        public static IModule Create(IUnityContainer container = null)
        {
            if (module == null)
            {
                module = new Module();
            }
            return module;
        }

        public void Initialize()
        {
        }
    }
}
