using System;
using System.Reflection;

namespace App.Session
{
	/// <summary>
	/// Calls the callback named by a NormerelNetworkingMessage on every live behaviour that
	/// declares it, as the engine's SendMessage does. A callback that takes no parameters is
	/// called without the arguments. The client core itself is not a listener.
	/// </summary>
	internal static class MessageDispatcher
	{
		public static void Broadcast(PelnoTia.NormerelNetworkingMessage message, params object[] parameters)
		{
			Call(UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>(), message.ToString(), parameters);
		}

		public static void Call(UnityEngine.MonoBehaviour[] behaviours, string methodName, params object[] parameters)
		{
			foreach (UnityEngine.MonoBehaviour behaviour in behaviours)
			{
				if (!behaviour || behaviour is MrsClientBase)
				{
					continue;
				}
				MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (method == null)
				{
					continue;
				}
				int count = method.GetParameters().Length;
				method.Invoke(behaviour, count == 0 ? null : parameters);
			}
		}
	}
}
