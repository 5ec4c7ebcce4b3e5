// Stand-in for the MVVM framework's IoC container (Mvx): registration, lazy singletons,
// resolution and constructor injection of registered interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Platform
{
	public static class Mvx
	{
		static readonly object _lock = new object ();
		static readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>> ();

		public static void RegisterSingleton<TInterface> (TInterface instance) where TInterface : class
		{
			Register (typeof (TInterface), () => instance);
		}

		public static void LazyConstructAndRegisterSingleton<TInterface, TType> () where TInterface : class where TType : class, TInterface
		{
			Register (typeof (TInterface), Lazy (() => IocConstruct (typeof (TType))));
		}

		public static T Resolve<T> () where T : class
		{
			return (T)Resolve (typeof (T));
		}

		public static object Resolve (Type type)
		{
			Func<object> resolver;
			lock (_lock)
				_resolvers.TryGetValue (type, out resolver);
			// An unregistered type gives InvalidOperationException in this stub, where MvvmCross
			// throws MvxIoCResolveException.
			if (resolver == null)
				throw new InvalidOperationException ("Mvx: nothing is registered for " + type.FullName);
			return resolver ();
		}

		public static bool CanResolve (Type type)
		{
			lock (_lock)
				return _resolvers.ContainsKey (type);
		}

		public static bool TryResolve<T> (out T resolved) where T : class
		{
			resolved = CanResolve (typeof (T)) ? Resolve<T> () : null;
			return resolved != null;
		}

		/// <summary>
		/// Uses the public constructor with the most parameters whose types are all registered.
		/// </summary>
		public static object IocConstruct (Type type)
		{
			// This stub falls back to a smaller constructor whose parameters are all registered.
			// MvvmCross takes the constructor with the most parameters and throws when one of them
			// cannot be resolved, unless that parameter is optional.
			var constructor = type.GetConstructors ()
				.OrderByDescending (c => c.GetParameters ().Length)
				.FirstOrDefault (c => c.GetParameters ().All (p => CanResolve (p.ParameterType)));
			if (constructor == null)
				throw new InvalidOperationException ("Mvx: cannot construct " + type.FullName + ", unregistered parameter types: "
					+ string.Join (", ", type.GetConstructors ().SelectMany (c => c.GetParameters ()).Where (p => !CanResolve (p.ParameterType)).Select (p => p.ParameterType.Name).Distinct ()));
			var arguments = constructor.GetParameters ().Select (p => Resolve (p.ParameterType)).ToArray ();
			try {
				return constructor.Invoke (arguments);
			} catch (TargetInvocationException ex) {
				ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
				throw;
			}
		}

		public static void Trace (string message)
		{
			MvxTrace.Trace (message);
		}

		internal static void Register (Type type, Func<object> resolver)
		{
			lock (_lock)
				_resolvers [type] = resolver;
		}

		/// <summary>Builds once on first use; a failed construction is retried on the next call.</summary>
		internal static Func<object> Lazy (Func<object> constructor)
		{
			object instance = null;
			var gate = new object ();
			return () => {
				lock (gate) {
					if (instance == null)
						instance = constructor ();
					return instance;
				}
			};
		}
	}

	/// <summary>
	/// The registration chain used by MvxApplication.Initialize:
	/// CreatableTypes().EndingWith("X").AsInterfaces().RegisterAsLazySingleton().
	/// </summary>
	public static class MvxTypeExtensions
	{
		public static IEnumerable<Type> EndingWith (this IEnumerable<Type> types, string endingWith)
		{
			return types.Where (t => t.Name.EndsWith (endingWith, StringComparison.Ordinal));
		}

		public static IEnumerable<KeyValuePair<Type, Type[]>> AsInterfaces (this IEnumerable<Type> types)
		{
			return types.Select (t => new KeyValuePair<Type, Type[]> (t, t.GetInterfaces ()));
		}

		/// <summary>One instance per class, shared by all its interfaces, built on first Resolve.</summary>
		public static void RegisterAsLazySingleton (this IEnumerable<KeyValuePair<Type, Type[]>> pairs)
		{
			foreach (var pair in pairs) {
				var implementation = pair.Key;
				var resolver = Mvx.Lazy (() => Mvx.IocConstruct (implementation));
				foreach (var serviceType in pair.Value)
					Mvx.Register (serviceType, resolver);
			}
		}
	}
}
