using Common.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// The program's service locator. It binds every class of the program that carries an <see cref="IOCBinderAttribute"/>
    /// or a MEF <see cref="ExportAttribute"/> to its contract, creates it on demand and fills its imports
    /// (<see cref="IOCPropertyAttribute"/>, <see cref="IOCImportManyAttribute"/>, MEF Import/ImportMany).
    /// <see cref="Register{T}(T)"/> hands out a given instance instead (the locator itself as <see cref="IDI"/>).
    /// </summary>
    public class DILocator : IDI
    {
        private class Binding
        {
            public Type Implementation;
            public bool Shared;
        }

        public static DILocator Instance { get; } = new DILocator(typeof(DILocator).Assembly);

        private readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();
        private readonly Dictionary<Type, object> _registered = new Dictionary<Type, object>();
        private readonly Dictionary<Type, object> _shared = new Dictionary<Type, object>();
        private readonly object _lock = new object();

        public DILocator(params Assembly[] assemblies)
        {
            foreach (var type in assemblies.SelectMany(LoadableTypes).Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (var binder in type.GetCustomAttributes<IOCBinderAttribute>())
                {
                    Bind(binder.Contract, type, binder.Policy == IOCBinderPolicy.Shared || binder.Policy == IOCBinderPolicy.SingleInterfaceImplementation);
                }
                var creationPolicy = type.GetCustomAttribute<PartCreationPolicyAttribute>()?.CreationPolicy ?? CreationPolicy.Any;
                foreach (var export in type.GetCustomAttributes<ExportAttribute>())
                {
                    Bind(export.ContractType ?? type, type, creationPolicy != CreationPolicy.NonShared);
                }
            }
            Register<IDI>(this);
        }

        // Where a framework is missing (WPF off Windows), the types built on it can't load; the others still bind.
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private void Bind(Type contract, Type implementation, bool shared)
        {
            if (!_bindings.TryGetValue(contract, out var list))
            {
                _bindings[contract] = list = new List<Binding>();
            }
            list.Add(new Binding { Implementation = implementation, Shared = shared });
        }

        /// <summary>
        /// Hands out <paramref name="instance"/> for the contract <typeparamref name="T"/>, before any bound class.
        /// </summary>
        public void Register<T>(T instance)
        {
            lock (_lock)
            {
                _registered[typeof(T)] = instance;
            }
        }

        /// <summary>
        /// The first class bound to <typeparamref name="T"/>, or a concrete <typeparamref name="T"/> itself; default if none.
        /// </summary>
        public T One<T>()
        {
            return (T)One(typeof(T));
        }

        /// <summary>
        /// A new instance of the first class bound to <typeparamref name="T"/>, even where that binding is shared.
        /// </summary>
        public T New<T>()
        {
            return _bindings.TryGetValue(typeof(T), out var bindings) ? (T)Create(new Binding { Implementation = bindings[0].Implementation }) : One<T>();
        }

        /// <summary>
        /// Fills the imports of an instance that was created elsewhere.
        /// </summary>
        public void Satisfy(object instance)
        {
            for (var type = instance.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (property.IsDefined(typeof(IOCImportManyAttribute)) || property.IsDefined(typeof(ImportManyAttribute)))
                    {
                        var elementType = property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : typeof(object);
                        var items = Many(elementType);
                        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                        foreach (var item in items)
                        {
                            list.Add(item);
                        }
                        property.SetValue(instance, list);
                    }
                    else if (property.IsDefined(typeof(IOCPropertyAttribute)) || property.IsDefined(typeof(ImportAttribute)))
                    {
                        property.SetValue(instance, One(property.PropertyType));
                    }
                }
            }
        }

        private object One(Type contract)
        {
            lock (_lock)
            {
                if (_registered.TryGetValue(contract, out var registered))
                {
                    return registered;
                }
            }
            if (_bindings.TryGetValue(contract, out var bindings))
            {
                return Create(bindings[0]);
            }
            if (contract.IsClass && !contract.IsAbstract)
            {
                return Create(new Binding { Implementation = contract, Shared = false });
            }
            return null;
        }

        private IEnumerable<object> Many(Type contract)
        {
            return _bindings.TryGetValue(contract, out var bindings) ? bindings.Select(Create).ToList() : new List<object>();
        }

        private object Create(Binding binding)
        {
            lock (_lock)
            {
                if (binding.Shared && _shared.TryGetValue(binding.Implementation, out var existing))
                {
                    return existing;
                }
                var constructors = binding.Implementation.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(IOCConstructorAttribute)) || c.IsDefined(typeof(ImportingConstructorAttribute)))
                    ?? constructors.OrderBy(c => c.GetParameters().Length).First();
                var instance = constructor.Invoke(constructor.GetParameters().Select(p => One(p.ParameterType)).ToArray());
                if (binding.Shared)
                {
                    _shared[binding.Implementation] = instance;
                }
                Satisfy(instance);
                return instance;
            }
        }
    }
}
