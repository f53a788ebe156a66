/*
 * Turns a reflected method into one uniform invoker, a Func<object, object[], object> that takes
 * the target and an argument array and returns the result, or null for void methods. The static
 * constructor looks up eleven action helpers and eleven func helpers by name, one for each
 * parameter count from 0 to 10. GetGenericHelperForArguments picks a helper by parameter count and
 * by whether the method returns a value, then closes it over the target, parameter and return
 * types. The chosen helper builds a strongly typed open-instance delegate once, and the lambda it
 * returns only casts and forwards. Methods with more than ten parameters fall back to
 * MethodInfo.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dralevio.JsonRPC
{
    public static class DelegateExtractor
    {
        /// <summary>
        /// Indexed by parameter count: slot n holds the open generic func helper whose name ends in
        /// n, used for methods that return a value.
        /// </summary>
        private static MethodInfo[] funcHelper;
        /// <summary>
        /// Indexed by parameter count like funcHelper, but holds the helpers for void methods.
        /// </summary>
        private static MethodInfo[] actionHelper;

        /// <summary>
        /// The slots are filled by name, so each helper's name must stay the prefix plus its
        /// parameter count. If a helper is renamed, its slot stays null and MakeGenericMethod then
        /// fails for that count.
        /// </summary>
        static DelegateExtractor()
        {
            funcHelper = new MethodInfo[11];
            actionHelper = new MethodInfo[11];
            // Eleven slots cover 0 through 10 parameters, matching the largest helpers below.
            // Adding a larger helper means raising this bound, both array sizes and the check in
            // GetGenericHelperForArguments together.
            for (int i = 0; i < 11; ++i)
            {
                // NonPublic | Static is required because the helpers are private static methods;
                // without both flags GetMethod would not find them.
                funcHelper[i] = typeof(DelegateExtractor).GetMethod("GetFuncHelperArg" + i, BindingFlags.NonPublic | BindingFlags.Static);
                actionHelper[i] = typeof(DelegateExtractor).GetMethod("GetActionHelperArg" + i, BindingFlags.NonPublic | BindingFlags.Static);
            }
        }
        /// <summary>
        /// Uses ReflectedType, the type the MethodInfo was obtained through, as the target type.
        /// That type becomes the first generic argument and the cast applied to the target object
        /// on every call.
        /// </summary>
        public static Func<object, object[], object> GetDelegate(MethodInfo method)
        {
            return GetDelegate(method.ReflectedType, method);
        }

        /// <summary>
        /// All reflection work happens here, once: each later call of the returned function only
        /// casts its inputs and calls a typed delegate. For example, a method with 11 parameters
        /// has no helper, so every call goes through MethodInfo.Invoke instead.
        /// </summary>
        public static Func<object, object[], object> GetDelegate(Type instanceType, MethodInfo method)
        {
            var helper = GetGenericHelperForArguments(instanceType, method, method.GetParameters());
            // Null means the method has more than ten parameters. On that path, exceptions thrown
            // by the method arrive wrapped in TargetInvocationException; on the delegate path they
            // propagate unwrapped.
            if (helper == null)
                return (t, args) => method.Invoke(t, args);
            // The helper is a static generic method whose only parameter is the MethodInfo, so it
            // is invoked with a null target, and what it returns is the invoker lambda.
            return (Func<object, object[], object>)helper.Invoke(null, new object[] { method });
        }

        /// <summary>
        /// Builds the generic arguments in the order the helpers declare their type parameters: the
        /// target type, then each parameter type, then the return type if it is not void. Example:
        /// string Join(int a, bool b) on type T gives [T, int, bool, string], and with two
        /// parameters and a non-void return it selects funcHelper[2].
        /// </summary>
        private static MethodInfo GetGenericHelperForArguments(Type instanceType, MethodInfo method, ParameterInfo[] parameters)
        {
            var genericTypeArguments = new List<Type>();
            genericTypeArguments.Add(instanceType);
            foreach (var parameter in parameters)
                genericTypeArguments.Add(parameter.ParameterType);
            // Void is left out because the action helpers have no return type parameter; including
            // it would give MakeGenericMethod one type argument too many.
            if (method.ReturnType != typeof(void))
                genericTypeArguments.Add(method.ReturnType);
            MethodInfo helper = null;
            // The parameter count is used directly as the index into the helper arrays, so this
            // bound keeps it within their eleven slots.
            if (parameters.Length <= 10)
            {
                if (method.ReturnType == typeof(void))
                    helper = actionHelper[parameters.Length];
                else
                    helper = funcHelper[parameters.Length];

            }
            else
            {
                return null;
            }
            // MakeGenericMethod needs exactly as many type arguments as the helper declares: the
            // parameter count plus 1 for action helpers, plus 2 for func helpers.
            return helper.MakeGenericMethod(genericTypeArguments.ToArray());
        }

        /// <summary>
        /// The action helpers differ only in arity. Each creates its delegate once, then returns a
        /// lambda that casts the target and each argument to its declared type and returns null,
        /// since there is no result to pass back.
        /// </summary>
        private static Func<object, object[], object> GetActionHelperArg0<TTarget>(MethodInfo method)
        {
            // Creating a delegate from an instance method, with a delegate type whose first
            // parameter is the target type, gives an open-instance delegate. The target is
            // supplied on each call rather than bound now, so one invoker serves every instance.
            var action = (Action<TTarget>)Delegate.CreateDelegate(typeof(Action<TTarget>), method);
            return (t, args) =>
            {
                // The cast to TTarget throws InvalidCastException when the object is not of the
                // target type.
                action((TTarget)t);
                return null;
            };
        }

        private static Func<object, object[], object> GetActionHelperArg1<TTarget, TArg0>(MethodInfo method)
        {
            var action = (Action<TTarget, TArg0>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0>), method);
            return (t, args) =>
            {
                // args must hold at least as many elements as the method has parameters. A shorter
                // array throws IndexOutOfRangeException, and extra elements are ignored. For a
                // value-type parameter the cast is an unboxing, so the element must already be
                // that exact boxed type: a boxed long passed for an int parameter throws
                // InvalidCastException, and null throws NullReferenceException.
                action((TTarget)t, (TArg0)args[0]);
                return null;
            };
        }

        private static Func<object, object[], object> GetActionHelperArg2<TTarget, TArg0, TArg1>(MethodInfo method)
        {
            var action = (Action<TTarget, TArg0, TArg1>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1>), method);
            return (t, args) =>
            {
                // Element i of args maps to parameter i, in declaration order.
                action((TTarget)t, (TArg0)args[0], (TArg1)args[1]);
                return null;
            };
        }

        private static Func<object, object[], object> GetActionHelperArg3<TTarget, TArg0, TArg1, TArg2>(MethodInfo method)
        {
            var action = (Action<TTarget, TArg0, TArg1, TArg2>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2>), method);
            return (t, args) =>
            {
                action((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2]);
                return null;
            };
        }

        private static Func<object, object[], object> GetActionHelperArg4<TTarget, TArg0, TArg1, TArg2, TArg3>(MethodInfo method)
        {
            var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3>), method);
            return (t, args) =>
            {
                action((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3]);
                return null;
            };
        }

        private static Func<object, object[], object> GetActionHelperArg5<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4>(MethodInfo method)
        {
            var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4>), method);
            return (t, args) =>
            {
                // Same casting rules as the one-argument helper, applied to each of the five
                // elements.
                action((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4]);
                return null;
            };
        }

        private static Func<object, object[], object> GetActionHelperArg6<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5>(MethodInfo method)
        {
            var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5>), method);
            return (t, args) =>
            {
                action((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5]);
                return null;
            };
        }

        private static Func<object, object[], object> GetActionHelperArg7<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6>(MethodInfo method)
        {
            var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6>), method);
            return (t, args) =>
            {
                action((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6]);
                return null;
            };
        }

        private static Func<object, object[], object> GetActionHelperArg8<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7>(MethodInfo method)
        {
            var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7>), method);
            return (t, args) =>
            {
                // Eight arguments: args needs at least eight elements, indexed 0 to 7.
                action((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7]);
                return null;
            };
        }

        private static Func<object, object[], object> GetActionHelperArg9<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8>(MethodInfo method)
        {
            var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8>), method);
            return (t, args) =>
            {
                action((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7], (TArg8)args[8]);
                return null;
            };
        }

        private static Func<object, object[], object> GetActionHelperArg10<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9>(MethodInfo method)
        {
            var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9>), method);
            return (t, args) =>
            {
                // Ten arguments is the largest arity handled; anything larger takes the
                // MethodInfo.Invoke path in GetDelegate.
                action((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7], (TArg8)args[8], (TArg9)args[9]);
                return null;
            };
        }

        /// <summary>
        /// The func helpers mirror the action helpers, but take a trailing TReturnValue type
        /// argument and return the method's result. A value-type result is boxed into the object
        /// return.
        /// </summary>
        private static Func<object, object[], object> GetFuncHelperArg0<TTarget, TReturnValue>(MethodInfo method)
        {
            // TReturnValue must match the method's return type exactly;
            // GetGenericHelperForArguments ensures this by passing method.ReturnType last.
            var func = (Func<TTarget, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TReturnValue>), method);
            return (t, args) => {
                return func((TTarget)t);
            };
        }

        private static Func<object, object[], object> GetFuncHelperArg1<TTarget, TArg0, TReturnValue>(MethodInfo method)
        {
            var func = (Func<TTarget, TArg0, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TReturnValue>), method);
            return (t, args) => {
                // Same argument rules as the action helpers: one element per parameter, each
                // already of the exact parameter type when that type is a value type.
                return func((TTarget)t, (TArg0)args[0]);
            };
        }

        private static Func<object, object[], object> GetFuncHelperArg2<TTarget, TArg0, TArg1, TReturnValue>(MethodInfo method)
        {
            var func = (Func<TTarget, TArg0, TArg1, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TReturnValue>), method);
            return (t, args) => {
                return func((TTarget)t, (TArg0)args[0], (TArg1)args[1]);
            };
        }

        private static Func<object, object[], object> GetFuncHelperArg3<TTarget, TArg0, TArg1, TArg2, TReturnValue>(MethodInfo method)
        {
            var func = (Func<TTarget, TArg0, TArg1, TArg2, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TReturnValue>), method);
            return (t, args) => {
                // Elements 0 to 2 of args feed the three parameters in order.
                return func((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2]);
            };
        }

        private static Func<object, object[], object> GetFuncHelperArg4<TTarget, TArg0, TArg1, TArg2, TArg3, TReturnValue>(MethodInfo method)
        {
            var func = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TReturnValue>), method);
            return (t, args) => {
                return func((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3]);
            };
        }

        private static Func<object, object[], object> GetFuncHelperArg5<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TReturnValue>(MethodInfo method)
        {
            var func = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TReturnValue>), method);
            return (t, args) => {
                return func((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4]);
            };
        }

        private static Func<object, object[], object> GetFuncHelperArg6<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TReturnValue>(MethodInfo method)
        {
            var func = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TReturnValue>), method);
            return (t, args) => {
                // Six arguments, read from args indices 0 to 5.
                return func((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5]);
            };
        }

        private static Func<object, object[], object> GetFuncHelperArg7<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TReturnValue>(MethodInfo method)
        {
            var func = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TReturnValue>), method);
            return (t, args) => {
                return func((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6]);
            };
        }

        private static Func<object, object[], object> GetFuncHelperArg8<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TReturnValue>(MethodInfo method)
        {
            var func = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TReturnValue>), method);
            return (t, args) => {
                return func((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7]);
            };
        }

        private static Func<object, object[], object> GetFuncHelperArg9<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TReturnValue>(MethodInfo method)
        {
            var func = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TReturnValue>), method);
            return (t, args) => {
                return func((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7], (TArg8)args[8]);
            };
        }

        private static Func<object, object[], object> GetFuncHelperArg10<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TReturnValue>(MethodInfo method)
        {
            var func = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TReturnValue>), method);
            return (t, args) => {
                // The largest func arity; the result of the typed call is returned as object.
                return func((TTarget)t, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7], (TArg8)args[8], (TArg9)args[9]);
            };
        }
    }
}
