/*
 * Memoizes reflection lookups per Type and per MethodInfo in two process-wide
 * ConcurrentDictionaries, so interfaces, public methods, custom attributes and compiled invokers
 * are computed once and then reused. GetCacheForType and GetCacheForMethod create each entry on
 * first request, and entries are never removed. Invoke routes calls through DelegateExtractor and
 * builds the typed invoker lazily on the first call for each method. Cached arrays are handed out
 * as they are, so every caller shares them and must not modify them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dralevio.JsonRPC;

namespace JsonRPCWinRT
{
    internal static class ReflectionExtensions
    {
        /// <summary>
        /// Holds one type's lazily computed reflection results. The attribute tables are keyed by
        /// attribute type, with inherited and non-inherited lookups kept in separate tables.
        /// </summary>
        private class TypeReflectionCache
        {
            private Type type;
            private MethodInfo[] methods;
            private Type[] interfaces;
            private ConcurrentDictionary<Type, object[]> customAttributes;
            private ConcurrentDictionary<Type, object[]> customInheritAttributes;
            public TypeReflectionCache(Type type)
            {
                this.type = type;
                customAttributes = new ConcurrentDictionary<Type, object[]>();
                customInheritAttributes = new ConcurrentDictionary<Type, object[]>();
            }

            public Type[] Interfaces
            {
                get {
                    // There is no lock: threads that read before the first store may each call
                    // GetInterfaces, and the field keeps whichever array was written last.
                    return (interfaces = interfaces ?? type.GetInterfaces());
                }
            }

            public MethodInfo[] Methods
            {
                get {
                    if (methods == null)
                    {
                        // Type.GetMethods() with no binding flags returns public instance and
                        // static methods, including inherited public ones.
                        methods = type.GetMethods();
                    }
                    return methods;
                }
            }

            public object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                if (inherit)
                    return GetCustomAttributeInherits(attributeType);
                return GetCustomAttributes(attributeType);
            }

            public object[] GetCustomAttributes(Type attributeType)
            {
                object[] attributes;
                // The steps are check, compute, then TryAdd. If another thread added the entry
                // first, TryAdd fails and the call repeats, so it returns the stored array and
                // every caller sees the same instance.
                if (!customAttributes.TryGetValue(attributeType, out attributes))
                {
                    attributes = type.GetCustomAttributes(attributeType, inherit: false);
                    if (!customAttributes.TryAdd(attributeType, attributes))
                        return GetCustomAttributes(attributeType);
                }
                return attributes;
            }

            public object[] GetCustomAttributeInherits(Type attributeType)
            {
                object[] attributes;
                if (!customInheritAttributes.TryGetValue(attributeType, out attributes))
                {
                    attributes = type.GetCustomAttributes(attributeType, inherit: true);
                    if (!customInheritAttributes.TryAdd(attributeType, attributes))
                        return GetCustomAttributeInherits(attributeType);
                }
                return attributes;
            }
        }

        private class MethodReflectionCache
        {
            /// <summary>
            /// Built on the first read of Invoker and reused for every later call of this method.
            /// </summary>
            private Func<object, object[], object> invoker;
            private MethodInfo methodInfo;
            private ConcurrentDictionary<Type, object[]> customAttributes;
            private ConcurrentDictionary<Type, object[]> customInheritAttributes;
            public MethodReflectionCache(MethodInfo methodInfo)
            {
                this.methodInfo = methodInfo;
                customAttributes = new ConcurrentDictionary<Type, object[]>();
                customInheritAttributes = new ConcurrentDictionary<Type, object[]>();
            }

            public Func<object, object[], object> Invoker
            {
                get {
                    // The first read pays for DelegateExtractor's reflection work; if threads race
                    // here, the invoker may be built twice, and one result is kept.
                    return (invoker = invoker ?? DelegateExtractor.GetDelegate(methodInfo));
                }
            }

            public object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                if (inherit)
                    return GetCustomAttributeInherits(attributeType);
                 return GetCustomAttributes(attributeType);
            }

            public object[] GetCustomAttributes(Type attributeType)
            {
                object[] attributes;
                if (!customAttributes.TryGetValue(attributeType, out attributes))
                {
                    attributes = methodInfo.GetCustomAttributes(attributeType, inherit: false);
                    if (!customAttributes.TryAdd(attributeType, attributes))
                        return GetCustomAttributes(attributeType);
                }
                return attributes;
            }

            public object[] GetCustomAttributeInherits(Type attributeType)
            {
                object[] attributes;
                if (!customInheritAttributes.TryGetValue(attributeType, out attributes))
                {
                    attributes = methodInfo.GetCustomAttributes(attributeType, inherit: true);
                    if (!customInheritAttributes.TryAdd(attributeType, attributes))
                        return GetCustomAttributeInherits(attributeType);
                }
                return attributes;
            }
        }

        /// <summary>
        /// Static and never trimmed: an entry lasts for the life of the process for every type or
        /// method ever looked up.
        /// </summary>
        static ConcurrentDictionary<Type, TypeReflectionCache> TypeCache = new ConcurrentDictionary<Type, TypeReflectionCache>();
        static ConcurrentDictionary<MethodInfo, MethodReflectionCache> MethodCache = new ConcurrentDictionary<MethodInfo, MethodReflectionCache>();

        internal static MethodInfo[] GetMethods(Type type)
        {
            var typeCache = GetCacheForType(type);
            var directMethods = typeCache.Methods;
            // Interface methods come first, then the type's own public methods. Interfaces are
            // gathered both from the full interface list and again through each interface's own
            // recursion, so methods can repeat. For example, if T implements IB and IB extends IA,
            // IA's methods appear once through IB and once directly.
            return typeCache.Interfaces.SelectMany(i => GetMethods(i)).Concat(directMethods)
                                     .ToArray();
        }

        internal static object[] GetCustomAttributes(Type type, Type attributeType, bool inherit)
        {
            // Reads straight from reflection on every call; the type cache's attribute tables are
            // not used here.
            return type.GetCustomAttributes(attributeType, inherit);
        }

        private static TypeReflectionCache GetCacheForType(Type type)
        {
            TypeReflectionCache typeCache;
            // Uses the same check-then-TryAdd pattern as the attribute tables. A losing thread's
            // new cache is discarded and the retry returns the winner's, so each type maps to a
            // single cache object.
            if (!TypeCache.TryGetValue(type, out typeCache))
            {
                typeCache = new TypeReflectionCache(type);
                if (!TypeCache.TryAdd(type, typeCache))
                    return GetCacheForType(type);
            }
            return typeCache;
        }

        private static MethodReflectionCache GetCacheForMethod(MethodInfo methodInfo)
        {
            MethodReflectionCache methodCache;
            // Same pattern, giving one cache object per MethodInfo key.
            if (!MethodCache.TryGetValue(methodInfo, out methodCache))
            {
                methodCache = new MethodReflectionCache(methodInfo);
                if (!MethodCache.TryAdd(methodInfo, methodCache))
                    return GetCacheForMethod(methodInfo);
            }
            return methodCache;
        }

        internal static bool IsGenericType(Type type)
        {
            return type.IsGenericType;
        }

        internal static IEnumerable<Type> GetInterfaces(Type targetType)
        {
            var typeCache = GetCacheForType(targetType);
            return typeCache.Interfaces;
        }

        internal static object[] GetCustomAttributes(MethodInfo methodInfo, Type type, bool inherit)
        {
            var methodCache = GetCacheForMethod(methodInfo);
            return methodCache.GetCustomAttributes(type, inherit);
        }

        /// <summary>
        /// args follow DelegateExtractor's rules: one element per parameter, and for methods with
        /// up to ten parameters, value-type elements must be the exact boxed type.
        /// </summary>
        internal static object Invoke(MethodInfo methodInfo, object instance, object[] args)
        {
            var methodCache = GetCacheForMethod(methodInfo);
            return methodCache.Invoker(instance, args);
        }
    }
}
