/*
 * Wraps MessagingCenter so messages are keyed by an Events name and carry one typed argument.
 */
using System;
namespace Melbetra
{
    public static class Utilities
    {
		private static readonly object _object = new object();

		public static void Subscribe<TArgs>(this object subscriber, Events eventSubscribed, Action<TArgs> callBack)
		{
			// The sender is dropped; only the argument reaches the callback.
			Xamarin.Forms.MessagingCenter.Subscribe<object, TArgs>(subscriber, eventSubscribed.ToString(), (e, a) => { callBack(a); }); 
		}

		public static void Notify<TArgs>(Events eventNotified, TArgs argument)
		{
			// Every notification is sent from one shared private object.
			Xamarin.Forms.MessagingCenter.Send(_object, eventNotified.ToString(), argument);
		}
    }
}
