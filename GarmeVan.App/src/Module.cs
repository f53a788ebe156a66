/*
 * Keeps a single Module instance: the first Create call builds it and sets the static Container,
 * and later calls return that instance and ignore their argument.
 */
using System.Reflection;
using Microsoft.Practices.Unity;
using GarmeVan.Base.Contracts;

namespace GarmeVan.App;

public class Module : IModule
{
    public static IUnityContainer Container { get; set; }
    public static IModule Create(IUnityContainer container = null) => module ?? (module = new Module(container));
    static IModule module = null;
    Module(IUnityContainer container) => Container = container;

    public void Initialize()
    {
    }

    public void RegisterRpcTypes()
    {
    }

    public Assembly GetAssembly() => GetType().Assembly;
}
