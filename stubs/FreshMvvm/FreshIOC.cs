// Stand-in for FreshMvvm's FreshIOC (package FreshMvvm): the app's one container of services.
// - Register<T>(instance): Resolve<T> gives that instance.
// - Register<T, TImpl>(): Resolve<T> gives one TImpl, made at the first Resolve.
// - Resolve of a class that is not registered makes a new one each time.
// A class is made through its public constructor with the most parameters that the container
// can all resolve; each parameter is resolved from the container in turn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FreshMvvm
{
    public static class FreshIOC
    {
        public static FreshIOCContainer Container { get; } = new FreshIOCContainer();
    }

    public class FreshIOCContainer
    {
        private readonly object gate = new object();
        private readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();

        /// <summary>
        /// Register returns nothing in this stub, so calls cannot chain options such as AsSingleton
        /// or AsMultiInstance, unlike FreshMvvm, whose Register returns registration options.
        /// </summary>
        public void Register<T>(T instance) where T : class
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }
            lock (gate)
            {
                registrations[typeof(T)] = new Registration(typeof(T)) { Instance = instance };
            }
        }

        public void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (gate)
            {
                registrations[typeof(T)] = new Registration(typeof(TImpl));
            }
        }

        public void Unregister<T>() where T : class
        {
            lock (gate)
            {
                registrations.Remove(typeof(T));
            }
        }

        public T Resolve<T>() where T : class
        {
            lock (gate)
            {
                return (T)Resolve(typeof(T), new Stack<Type>());
            }
        }

        private object Resolve(Type type, Stack<Type> making)
        {
            Registration registration;
            if (registrations.TryGetValue(type, out registration))
            {
                if (registration.Instance == null)
                {
                    registration.Instance = Make(registration.ImplementationType, making);
                }
                return registration.Instance;
            }
            return Make(type, making);
        }

        private object Make(Type type, Stack<Type> making)
        {
            if (!CanMake(type))
            {
                throw new InvalidOperationException("FreshIOC cannot make " + type.FullName + ": it is not registered.");
            }
            if (making.Contains(type))
            {
                throw new InvalidOperationException("FreshIOC cannot make " + type.FullName + ": it needs itself.");
            }

            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType, new HashSet<Type> { type })));
            if (constructor == null)
            {
                throw new InvalidOperationException("FreshIOC cannot make " + type.FullName + ": no constructor has parameters that it can give.");
            }

            making.Push(type);
            try
            {
                var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType, making)).ToArray();
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                throw new InvalidOperationException("FreshIOC could not make " + type.FullName + ": " + e.InnerException.Message, e.InnerException);
            }
            finally
            {
                making.Pop();
            }
        }

        /// <summary>Whether Resolve(type) can succeed; seen holds the types being made around it.</summary>
        private bool CanResolve(Type type, HashSet<Type> seen)
        {
            Registration registration;
            if (registrations.TryGetValue(type, out registration))
            {
                if (registration.Instance != null)
                {
                    return true;
                }
                type = registration.ImplementationType;
            }

            if (!CanMake(type) || !seen.Add(type))
            {
                return false;
            }
            var possible = type.GetConstructors()
                .Any(c => c.GetParameters().All(p => CanResolve(p.ParameterType, seen)));
            seen.Remove(type);
            return possible;
        }

        /// <summary>Whether type is a class that can be made without being registered.</summary>
        private static bool CanMake(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray
                && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;
        }

        private class Registration
        {
            public Registration(Type implementationType)
            {
                ImplementationType = implementationType;
            }

            public Type ImplementationType { get; }

            public object Instance { get; set; }
        }
    }
}
