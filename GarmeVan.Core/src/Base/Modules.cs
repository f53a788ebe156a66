/*
 * Builds the Unity container every program starts with. Each module type's static
 * Create(container) is called in list order, then Initialize on each module in the same order, so
 * a module may resolve in Initialize what an earlier module registered.
 */
using GarmeVan.Base.Contracts;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GarmeVan.Base
{
    public static class Modules
    {
        public static IUnityContainer InitializeModules(IEnumerable<Type> moduleTypes)
        {
            IUnityContainer container = new UnityContainer();
            var modules = moduleTypes
                .Select(type => (IModule)type.GetMethod("Create", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { container }))
                .ToList();
            foreach (var module in modules)
            {
                module.Initialize();
            }
            return container;
        }
    }
}
