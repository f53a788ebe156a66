/*
 * Forwards callback ids and their JSON parameters to the web view registered under a resource id.
 */
using GarmeVan.Base.Contracts;
using GarmeVan.Objects.Contracts;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.Objects
{
  public class CallbackInvoke : IInvoke
  {
    public CallbackInvoke(IResourceManager viewManager)
    {
      this.viewManager = viewManager;
    }

    public void invokeCallbacks(int targetId, int[] ids, Newtonsoft.Json.Linq.JArray parameters)
    {
      // If the resource under this id is not an IWebView, the cast throws.
      IWebView target = (IWebView)viewManager.Get(targetId);
      if (target == null)
        return;

      target.InvokeCallbacks(ids, parameters);

    }

    private IResourceManager viewManager;
    private ViewListeners loadingStateChangeListeners = new ViewListeners();

  }
}
