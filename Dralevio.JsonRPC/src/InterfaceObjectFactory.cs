/*
 * Generates, at run time, a class that implements a given interface by forwarding every call to
 * RPCProxy.InvokeMethod. ConstructType first collects the interface's methods and properties,
 * walking inherited interfaces too. It then emits each property accessor, removing it from the
 * method list, and emits the remaining methods. Each generated body packs its arguments into an
 * object[] and passes them with the interface's own MethodInfo, then unboxes or discards the
 * result. Built types are cached per interface under a lock, so each interface is generated once
 * per process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Dralevio.JsonRPC
{
	internal static class InterfaceObjectFactory
	{
		/// <summary>
		/// Maps each interface type to its generated proxy type; all reads and writes happen inside
		/// the lock in ConstructType.
		/// </summary>
		private static Dictionary<Type, Type> typeMap = new Dictionary<Type, Type>();

		public static Type ConstructType<T>()
		{
			lock (typeMap)
			{
				Type impleType = null;
				// A cache hit returns the earlier type, so a second dynamic assembly is not
				// defined for the same interface.
				if (typeMap.TryGetValue(typeof(T), out impleType))
				{
					return impleType;
				}

				var assemblyName = new AssemblyName("JsonRPCDynamicAssembly");

				var appDomain = AppDomain.CurrentDomain;
				// Run access keeps the assembly in memory for this process only; it cannot be
				// saved to disk.
				var assemBuilder = appDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
				var moduleBuilder = assemBuilder.DefineDynamicModule(assemblyName.Name + ".dll");

				var interfaceType = typeof(T);
				// The type derives from RPCProxy and implements the interface, so every emitted
				// body can call the inherited InvokeMethod; for an interface IFoo the name ends in
				// InterfaceRPCProxy.ImplOfIFoo.
				TypeBuilder typeBuilder = moduleBuilder.DefineType(typeof(InterfaceObjectFactory).Namespace + ".InterfaceRPCProxy." + "ImplOf" + interfaceType.Name, TypeAttributes.NotPublic, typeof(RPCProxy), new Type[] { interfaceType });
				var baseCtor = typeof(Object).GetConstructor(new Type[] { });
				// GetProxy creates instances through Activator.CreateInstance, which needs this
				// public parameterless constructor; its body only calls the Object constructor.
				var ctor = typeBuilder.DefineConstructor(MethodAttributes.Public, System.Reflection.CallingConventions.Standard, Type.EmptyTypes);
				var ctorGen = ctor.GetILGenerator();
				ctorGen.Emit(OpCodes.Ldarg_0);
				ctorGen.Emit(OpCodes.Call, baseCtor);
				ctorGen.Emit(OpCodes.Ret);

				// get all the methods (including the inherited interface ones)
				var baseInterfaceMehods = new List<MethodInfo>();
				// Type.GetMethods on an interface does not return methods of its base interfaces,
				// so the helper recurses through GetInterfaces.
				AddMethodsToList(baseInterfaceMehods, interfaceType);

				// get all the properties (including the inherited interface ones)
				var baseInterfaceProperties = new List<PropertyInfo>();
				AddPropertiesToList(baseInterfaceProperties, interfaceType);

				// create the properties (all the props will be removed from the list)
				CreateProperties(typeBuilder, baseInterfaceMehods, baseInterfaceProperties);

				// create the methods
				CreateMethods(typeBuilder, baseInterfaceMehods);

				// CreateType seals the type, so every method and override must be defined before
				// this call.
				impleType = typeBuilder.CreateType();
				// The entry is added only after CreateType succeeds, so a failed generation leaves
				// nothing cached and the next call tries again.
				typeMap.Add(typeof(T), impleType);
				return impleType;
			}
		}

		/// <summary>
		/// Emits, for each remaining interface method, a body equivalent to returning
		/// (TReturn)InvokeMethod(interfaceMethod, new object[] { arg1, arg2, ... }).
		/// </summary>
		private static void CreateMethods(TypeBuilder typeBuilder, List<MethodInfo> methods)
		{
			foreach (var methodInfo in methods)
			{
				var returnType = methodInfo.ReturnType;
				var paramterTypes = new List<Type>();
				foreach (var paramter in methodInfo.GetParameters())
				{
					paramterTypes.Add(paramter.ParameterType);
				}

				// FamANDAssem and Family together set the same bits as Public; Virtual is required
				// so the method can implement the interface slot.
				var methodBuilder = typeBuilder.DefineMethod(methodInfo.Name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual, returnType, paramterTypes.ToArray());
				var methodGen = methodBuilder.GetILGenerator();

				var inputParams = methodInfo.GetParameters();
				var invokeParameterArray = methodGen.DeclareLocal(typeof(object[]));

				// create the new object[] to pass the parameters in
				methodGen.Emit(OpCodes.Ldc_I4_S, inputParams.Length);
				methodGen.Emit(OpCodes.Newarr, typeof(object));
				methodGen.Emit(OpCodes.Stloc, invokeParameterArray);

				// With no parameters the empty array is still passed, so InvokeMethod never
				// receives null.
				if (inputParams.Length > 0)
				{
					// The array reference stays on the stack: each element store consumes one
					// copy, and the Ldloc at the end of every iteration pushes the next.
					methodGen.Emit(OpCodes.Ldloc, invokeParameterArray);
					for (int i = 0; i < inputParams.Length; ++i)
					{
						methodGen.Emit(OpCodes.Ldc_I4_S, i);
						// Argument 0 is this, so interface parameter i is argument i + 1.
						methodGen.Emit(OpCodes.Ldarg, i + 1);

						var parameterType = inputParams[i].ParameterType;
						// Value types and generic parameters must be boxed before they are stored
						// in an object[]; for a call Foo(5, "x"), the array holds a boxed 5 and
						// the string "x".
						if (parameterType.IsValueType || parameterType.IsGenericParameter)
						{
							methodGen.Emit(OpCodes.Box, parameterType);
						}

						methodGen.Emit(OpCodes.Stelem_Ref);
						methodGen.Emit(OpCodes.Ldloc, invokeParameterArray);
					}

					// Stores back the copy left over from the last iteration so the stack is empty
					// before the call sequence.
					methodGen.Emit(OpCodes.Stloc, invokeParameterArray);
				}

				var underlyingMethod = typeof(RPCProxy).GetMethod(
					"InvokeMethod",
					BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
					null,
					new Type[] { typeof(MethodInfo), typeof(object[]) },
					null);

				methodGen.Emit(OpCodes.Ldarg_0);
				// Ldtoken with GetMethodFromHandle yields the interface's own MethodInfo at run
				// time, so InvokeMethod sees its RPC attributes and return type.
				methodGen.Emit(OpCodes.Ldtoken, methodInfo);
				methodGen.Emit(
					OpCodes.Call,
					typeof(MethodBase).GetMethods()
					.First(
						m => m.Name == "GetMethodFromHandle"
						&& m.GetParameters().Length == 1)
				);
				methodGen.Emit(OpCodes.Castclass, typeof(MethodInfo));

				methodGen.Emit(OpCodes.Ldloc, invokeParameterArray);
				methodGen.Emit(OpCodes.Call, underlyingMethod);

				if (methodInfo.ReturnType != typeof(void))
				{
					// Unbox_Any unboxes value types, so an int comes back as an int, and acts as a
					// cast for reference types.
					methodGen.Emit(OpCodes.Unbox_Any, methodInfo.ReturnType);
				}
				else
				{
					// A void method has nothing to return, so InvokeMethod's result is dropped to
					// leave the stack empty.
					methodGen.Emit(OpCodes.Pop);
				}

				methodGen.Emit(OpCodes.Ret);

				// Binds this body to the exact interface method, which is what makes the generated
				// type implement it.
				typeBuilder.DefineMethodOverride(methodBuilder, methodInfo);
			}
		}

		/// <summary>
		/// Emits only accessor bodies and defines no property metadata; overriding the get and set
		/// methods is enough to implement the interface property. Each accessor is removed from
		/// methods so CreateMethods does not emit it a second time.
		/// </summary>
		private static void CreateProperties(
		TypeBuilder typeBuilder,
		List<MethodInfo> methods,
		List<PropertyInfo> properties)
		{
			foreach (var propertyInfo in properties)
			{
				var propertyName = propertyInfo.Name;
				var propertyType = propertyInfo.PropertyType;

				// getter
				var getMethod = propertyInfo.GetGetMethod();
				if (getMethod != null)
				{
					methods.Remove(getMethod);

					var getMethodBuilder = typeBuilder.DefineMethod(getMethod.Name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual, propertyType, Type.EmptyTypes);
					var getMethodGen = getMethodBuilder.GetILGenerator();

					var inputParams = getMethod.GetParameters();
					var invokeParameterArray = getMethodGen.DeclareLocal(typeof(object[]));

					// create the new object[] to pass the parameters in
					getMethodGen.Emit(OpCodes.Ldc_I4_S, inputParams.Length);
					getMethodGen.Emit(OpCodes.Newarr, typeof(object));
					getMethodGen.Emit(OpCodes.Stloc, invokeParameterArray);

					var underlyingMethod = typeof(RPCProxy).GetMethod(
						"InvokeMethod",
						BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
						null,
						new Type[] { typeof(MethodInfo), typeof(object[]) },
						null);

					getMethodGen.Emit(OpCodes.Ldarg_0);
					getMethodGen.Emit(OpCodes.Ldtoken, getMethod);
					getMethodGen.Emit(
						OpCodes.Call,
						typeof(MethodBase).GetMethods()
						.First(
							m => m.Name == "GetMethodFromHandle"
							&& m.GetParameters().Length == 1)
					);
					getMethodGen.Emit(OpCodes.Castclass, typeof(MethodInfo));

					getMethodGen.Emit(OpCodes.Ldloc, invokeParameterArray);
					getMethodGen.Emit(OpCodes.Call, underlyingMethod);

					// The getter always has a return value, so the result is unboxed or cast to
					// the property type without a void check.
					getMethodGen.Emit(OpCodes.Unbox_Any, getMethod.ReturnType);
					getMethodGen.Emit(OpCodes.Ret);

					typeBuilder.DefineMethodOverride(getMethodBuilder, getMethod);
				}

				// setter
				var setMethod = propertyInfo.GetSetMethod();
				if (setMethod != null)
				{
					methods.Remove(setMethod);

					var setMethodBuilder = typeBuilder	.DefineMethod(setMethod.Name,
						MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual,
						typeof(void), new Type[] { propertyInfo.PropertyType });

					// the value is passed on like a method's parameter
					var setMethodGen = setMethodBuilder.GetILGenerator();
					setMethodGen.Emit(OpCodes.Ldarg_0);
					setMethodGen.Emit(OpCodes.Ldtoken, setMethod);
					setMethodGen.Emit(OpCodes.Call, typeof(MethodBase).GetMethod("GetMethodFromHandle", new Type[] { typeof(RuntimeMethodHandle) }));
					setMethodGen.Emit(OpCodes.Castclass, typeof(MethodInfo));
					setMethodGen.Emit(OpCodes.Ldc_I4_1);
					setMethodGen.Emit(OpCodes.Newarr, typeof(object));
					// Dup keeps the one-element array on the stack for the call after the element
					// store consumes a copy.
					setMethodGen.Emit(OpCodes.Dup);
					setMethodGen.Emit(OpCodes.Ldc_I4_0);
					setMethodGen.Emit(OpCodes.Ldarg_1);
					// A value-type property value is boxed before it goes into the object[].
					if (propertyType.IsValueType)
						setMethodGen.Emit(OpCodes.Box, propertyType);
					setMethodGen.Emit(OpCodes.Stelem_Ref);
					setMethodGen.Emit(OpCodes.Call, typeof(RPCProxy).GetMethod("InvokeMethod"));
					// Setters return void, so the response object from InvokeMethod is discarded.
					setMethodGen.Emit(OpCodes.Pop);
					setMethodGen.Emit(OpCodes.Ret);

					typeBuilder.DefineMethodOverride(setMethodBuilder, setMethod);
				}
			}
		}

		private static void AddPropertiesToList(
		List<PropertyInfo> properties,
		Type interfaceType)
		{
			// Except skips properties already collected, so an interface reached twice through
			// inheritance adds nothing new.
			properties.AddRange(interfaceType.GetProperties().Except(properties));
			var inheritedTypes = interfaceType.GetInterfaces();
			foreach (var inherited in inheritedTypes)
			{
				AddPropertiesToList(properties, inherited);
			}
		}

		private static void AddMethodsToList(
		List<MethodInfo> methods,
		Type interfaceType)
		{
			// Except keeps each method once when an interface is reached through more than one
			// inheritance path.
			methods.AddRange(interfaceType.GetMethods().Except(methods));
			var inheritedTypes = interfaceType.GetInterfaces();
			foreach (var inherited in inheritedTypes)
			{
				AddMethodsToList(methods, inherited);
			}
		}
	}
}
