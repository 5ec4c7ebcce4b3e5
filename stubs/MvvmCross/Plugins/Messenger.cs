// Stand-in for the MVVM framework's Messenger plugin: publish/subscribe by message type.
// Subscribers are held strongly until their token is disposed; delivery is synchronous on the
// publishing thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugins.Messenger
{
	public abstract class MvxMessage
	{
		protected MvxMessage (object sender)
		{
			Sender = sender;
		}

		public object Sender { get; private set; }
	}

	public sealed class MvxSubscriptionToken : IDisposable
	{
		Action _unsubscribe;

		internal MvxSubscriptionToken (Action unsubscribe)
		{
			_unsubscribe = unsubscribe;
		}

		public void Dispose ()
		{
			_unsubscribe?.Invoke ();
			_unsubscribe = null;
		}
	}

	public interface IMvxMessenger
	{
		MvxSubscriptionToken Subscribe<TMessage> (Action<TMessage> deliveryAction) where TMessage : MvxMessage;
		void Publish<TMessage> (TMessage message) where TMessage : MvxMessage;
	}

	public class MvxMessengerHub : IMvxMessenger
	{
		readonly object _lock = new object ();
		readonly List<KeyValuePair<Type, Action<MvxMessage>>> _subscriptions = new List<KeyValuePair<Type, Action<MvxMessage>>> ();

		/// <summary>
		/// This stub holds subscribers strongly until Dispose, unlike the framework's Subscribe,
		/// which keeps them weakly by default.
		/// </summary>
		public MvxSubscriptionToken Subscribe<TMessage> (Action<TMessage> deliveryAction) where TMessage : MvxMessage
		{
			var subscription = new KeyValuePair<Type, Action<MvxMessage>> (typeof (TMessage), m => deliveryAction ((TMessage)m));
			lock (_lock)
				_subscriptions.Add (subscription);
			return new MvxSubscriptionToken (() => {
				lock (_lock)
					_subscriptions.Remove (subscription);
			});
		}

		public void Publish<TMessage> (TMessage message) where TMessage : MvxMessage
		{
			List<Action<MvxMessage>> receivers;
			lock (_lock)
				receivers = _subscriptions.Where (s => s.Key.IsInstanceOfType (message)).Select (s => s.Value).ToList ();
			foreach (var receiver in receivers)
				receiver (message);
		}
	}
}
