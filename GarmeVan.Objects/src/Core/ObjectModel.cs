/*
 * ResourceManager, View and Web are created once per container. CallbackInvoke, GarmeVanSession
 * and TraywindowInfo are built anew on every resolve. While no handler is set, single callbacks
 * are dropped without error. The overload that takes several IDs simply loops over the single-ID
 * overload.
 */
using Microsoft.Practices.Unity;
using GarmeVan.Objects;
using GarmeVan.Objects.Contracts;
using GarmeVan.Objects.UI.Views;
using GarmeVan.Objects.Windows.SkLegacy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Core
{
    /// <summary>
    /// The object model of one page or engine: registers the per-engine objects in its child
    /// container and hands callbacks to CallbackEventHandler until it is disposed.
    /// </summary>
    public class ObjectModel : IObjectModel
    {
        public Action<int, object[]> CallbackEventHandler { get; set; }

        public void registerInContainer(IUnityContainer container, int id)
        {
            container.RegisterType<IResourceManager, ResourceManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IInvoke, CallbackInvoke>();
            container.RegisterType<IGarmeVan, GarmeVanSession>();
            // The engine id is injected as View's rootViewID, which View.current then returns.
            container.RegisterType<IView, View>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IUnityContainer), typeof(Core.Contracts.IView), typeof(ObjectModelJSEngine.Contracts.IObjectModelJSEngine), typeof(IResourceManager), id));
            container.RegisterType<IWeb, Web>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISkLegacyTraywindowInfo, TraywindowInfo>();
        }

        public void InvokeCallback(int callbackId, params object[] args)
        {
            // The handler is copied to a local first. If Dispose clears it on another thread
            // between the null check and the call, no NullReferenceException can occur.
            var handler = CallbackEventHandler;
            if (handler == null)
                return;

            // A null params array, as in InvokeCallback(5, (object[])null), reaches the handler as
            // an empty array.
            handler(callbackId, args ?? new object[0]);
        }

        /// <summary>
        /// Every ID is invoked in order with the same args through the single-ID overload. A
        /// cleared handler therefore drops all of them.
        /// </summary>
        public void InvokeCallback(IEnumerable<int> callbackIds, bool async, params object[] args)
        {
            // ToArray copies the IDs first, so changes to the source list during the callbacks do
            // not disturb the loop.
            foreach (var callbackId in callbackIds.ToArray())
            {
                InvokeCallback(callbackId, args);
            }
        }

        public void Dispose()
        {
            CallbackEventHandler = null;
        }
    }
}
