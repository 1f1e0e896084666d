using System;
using System.Collections;
using System.Reflection;

using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.EventMediatorInterface;

namespace Torrimex.Obdatra.EventMediatorInterface
{
	/// <summary>
	/// Marks a subscriber's method as the handler of one event type. The event's values
	/// are passed as the method's arguments, in the order of the event's constructor.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class EventHandlerAttribute : Attribute
	{
		private Type _eventType;
		private bool _onGuiThread;

		public EventHandlerAttribute(Type eventType, bool onGuiThread)
		{
			_eventType = eventType;
			_onGuiThread = onGuiThread;
		}

		public Type EventType
		{
			get { return _eventType; }
		}

		public bool OnGuiThread
		{
			get { return _onGuiThread; }
		}
	}
}

namespace Torrimex.Obdatra.EventMediator
{
	public delegate object EventHandlerCall(object subscriber, object[] arguments);

	/// <summary>
	/// Hands each published event to the methods of the subscribers that are marked for its type.
	/// </summary>
	public static class EventMediatorFacade
	{
		private static ArrayList _subscribers = new ArrayList();

		public static void Subscribe(object subscriber)
		{
			lock (_subscribers)
			{
				if (!_subscribers.Contains(subscriber))
				{
					_subscribers.Add(subscriber);
				}
			}
		}

		public static void Unsubscribe(object subscriber)
		{
			lock (_subscribers)
			{
				_subscribers.Remove(subscriber);
			}
		}

		public static void Publish(EventArgs e)
		{
			object[] arguments = GetArguments(e);
			object[] subscribers;
			lock (_subscribers)
			{
				subscribers = _subscribers.ToArray();
			}

			foreach (object subscriber in subscribers)
			{
				foreach (MethodInfo method in subscriber.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					foreach (EventHandlerAttribute attribute in method.GetCustomAttributes(typeof(EventHandlerAttribute), true))
					{
						if (attribute.EventType != e.GetType())
						{
							continue;
						}

						if (attribute.OnGuiThread)
						{
							SingletonApplicationContext.Invoke(new EventHandlerCall(method.Invoke), true, subscriber, arguments);
						}
						else
						{
							method.Invoke(subscriber, arguments);
						}
					}
				}
			}
		}

		// The event's values, in the order of its constructor's parameters
		private static object[] GetArguments(EventArgs e)
		{
			ParameterInfo[] parameters = e.GetType().GetConstructors()[0].GetParameters();
			object[] arguments = new object[parameters.Length];
			for (int index = 0; index < parameters.Length; index++)
			{
				PropertyInfo property = e.GetType().GetProperty(
					parameters[index].Name,
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
				arguments[index] = property.GetValue(e, null);
			}
			return arguments;
		}
	}
}
