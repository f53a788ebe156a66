/*
 * Keeps one object model per engine, together with a Unity child container that scopes its kiosk
 * services, and routes RPC text from a script engine to a JSON-RPC dispatcher built over that
 * container. A subclass constructor first calls CreateChildContainerAndDispatcher. That call
 * disposes any previous model, creates a fresh ObjectModel, hooks its callbacks and registers the
 * services. The subclass then calls Init to connect the script engine. Callbacks from the object
 * model travel the other way, as generated script text passed to ExecuteScript.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using GarmeVan.Core.Contracts;
using GarmeVan.ObjectModelJSEngine.Contracts;
using GarmeVan.Objects;
using GarmeVan.Objects.Contracts;
using GarmeVan.Objects.Contracts.Printing;
using GarmeVan.Objects.Contracts.SkLegacy;
using ObjectModel = GarmeVan.Core.ObjectModel;
using GarmeVan.Objects.Printing;
using GarmeVan.Objects.Windows.SkLegacy;
using GarmeVan.WebView.Contracts;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Printing = GarmeVan.Objects.Printing.Printing;
using SiteCash = GarmeVan.Objects.Windows.SkLegacy.SiteCash;

namespace GarmeVan.ObjectModelJSEngine
{
    public abstract class ObjectModelJSEngine : IObjectModelJSEngine
    {
        /// <summary>
        /// The engine owns this container and disposes it with itself;
        /// CreateChildContainerAndDispatcher recreates it from parentUnityContainer each time it
        /// runs.
        /// </summary>
        protected IUnityContainer currentUnityContainer;
        protected IUnityContainer parentUnityContainer;
        private IJavaScriptEngine jsEngine;
        private IJsonRpcDispatcher jsonDispatcher;
        private IObjectModel objectModel;
        private IGarmeVanLegacy garmeVanLegacy;

        public abstract int ID { get; }

        public ObjectModelJSEngine(IUnityContainer unityContainer, IGarmeVanLegacy garmeVanLegacy)
        {
            this.parentUnityContainer = unityContainer;
            this.garmeVanLegacy = garmeVanLegacy;
        }

        public IObjectModel ObjectModel
        {
            get { return objectModel; }
        }

        public virtual void Dispose()
        {
            if (currentUnityContainer != null)
            {
                currentUnityContainer.Dispose();
                currentUnityContainer = null;
            }
        }

        /// <summary>
        /// jsonDispatcher is only assigned inside CreateChildContainerAndDispatcher, so that method
        /// must run before any RPC call arrives.
        /// </summary>
        public string HandleRpcCall(string rpcMessage)
        {
            return jsonDispatcher.Dispatch(rpcMessage);
        }

        public void Init(IJavaScriptEngine jsEngine)
        {
            this.jsEngine = jsEngine;
            // The handler is added with += on a Func. If Init runs more than once, the handlers
            // are chained and the engine gets only the last one's return value.
            jsEngine.OnRpcCall += HandleRpcCall;
        }

        protected void CreateChildContainerAndDispatcher()
        {
            // Disposing the old container also disposes the container-controlled singletons it
            // created, such as SiteCash and Workarea.
            if (currentUnityContainer != null)
            {
                currentUnityContainer.Dispose();
            }

            currentUnityContainer = parentUnityContainer.CreateChildContainer();

            // The old model must be disposed here, before CreateNewObjectModel overwrites the
            // objectModel field with a new one.
            EnsureOldObjectModelDisposed();
            CreateNewObjectModel();
        }

        private void CreateNewObjectModel()
        {
            objectModel = new ObjectModel();
            AttachCallbackHandler();
            RegisterChildContainerObjects();
        }

        private void AttachCallbackHandler()
        {
            objectModel.CallbackEventHandler = (int callbackID, object[] arguments) =>
            {
                // The callback ID is put first. For example, callback 7 with arguments "a" and 2
                // serializes to [7,"a",2], and the script becomes
                // _garmeVan.objectModelCallback.apply(_garmeVan, [7,"a",2]);
                List<object> argumentsList = arguments.ToList();
                argumentsList.Insert(0, callbackID);
                string resultJSON = JsonConvert.SerializeObject(argumentsList);

                StringBuilder resultScript = new StringBuilder();

                // The require line that binds _garmeVan is added only for ObjectModelNodeJS; for
                // any other subclass the script needs _garmeVan to be in scope already.
                if (GetType() == typeof(ObjectModelNodeJS))
                {
                    resultScript.Append("var _garmeVan = require('garmeVan:garmeVan/objectModel')._garmeVan;");
                }

                resultScript.Append("_garmeVan.objectModelCallback.apply(_garmeVan, ");
                resultScript.Append(resultJSON);
                resultScript.Append(");");
                jsEngine.ExecuteScript(resultScript.ToString());
            };
        }

        private void RegisterChildContainerObjects()
        {
            currentUnityContainer.RegisterInstance<IObjectModel>(objectModel);
            // With ExternallyControlledLifetimeManager the container does not dispose this engine
            // when the container itself is disposed, because the engine owns the container and not
            // the other way round.
            currentUnityContainer.RegisterInstance<IObjectModelJSEngine>(this, new ExternallyControlledLifetimeManager());
            // SiteCash has to registered as a singleton, since SiteCashQueue events are handled by SiteCash even if no web page is using it
            currentUnityContainer.RegisterType<ISiteCash, SiteCash>(new ContainerControlledLifetimeManager());
            // ContainerControlledLifetimeManager gives one shared instance per child container, so
            // every time the container is recreated the services start fresh.
            currentUnityContainer.RegisterType<IPrinting, Printing>(new ContainerControlledLifetimeManager());

            // Workarea has to registered as a singleton, since WorkareaEvents are handled by Workarea even if no Browser Process is attached
            currentUnityContainer.RegisterType<IWorkarea, Workarea>(new ContainerControlledLifetimeManager());

            // Register OnScreenKeyboard globally, since Keyboard Input has to be redirected even if no web page is loaded. Therefore OnScreenKeyboard needs to be a singleton.
            currentUnityContainer.RegisterType<IOnScreenKeyboard, OnScreenKeyboard>(new ContainerControlledLifetimeManager());

            // ScreenSaver should be available globally
            currentUnityContainer.RegisterType<IScreenSaver, ScreenSaver>(new ContainerControlledLifetimeManager());
            currentUnityContainer.RegisterType<ILanguageManager, LanguageManager>(new ContainerControlledLifetimeManager());
            currentUnityContainer.RegisterType<IURLs, GarmeVan.Objects.Windows.SkLegacy.URLs>(new ContainerControlledLifetimeManager());
            currentUnityContainer.RegisterType<IExternalApps, ExternalApps>(new ContainerControlledLifetimeManager());

            objectModel.registerInContainer(currentUnityContainer, ID);
            // The dispatcher is built over the child container that was just filled, and is
            // registered there as well.
            jsonDispatcher = new JsonRpcDispatcher(currentUnityContainer);
            currentUnityContainer.RegisterInstance<IJsonRpcDispatcher>(jsonDispatcher);

            // Load default language
            setDefaultLanguage();
        }

        private void setDefaultLanguage()
        {
            ILanguageManager languageMgr = currentUnityContainer.Resolve<ILanguageManager>();

            // Reading the current language and setting it again re-applies it, and it also makes
            // the LanguageManager singleton get created now instead of on first use.
            string language = languageMgr.getCurrentLanguage();
            languageMgr.setCurrentLanguage(language);
        }

        private void EnsureOldObjectModelDisposed()
        {
            if (objectModel != null)
            {
                // The field keeps pointing at the disposed model until CreateNewObjectModel
                // replaces it.
                objectModel.Dispose();
            }
        }
    }
}
