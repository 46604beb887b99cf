// Stand-in for the UnityScript.Lang / Boo.Lang runtime (UnityScript.Lang.UnityRuntimeServices), written from its callers in src/.
using System;
using System.Collections;
using Boo.Lang.Runtime;

namespace UnityScript.Lang
{
	public static class UnityRuntimeServices
	{
		/// <summary>
		/// Late-bound call as RuntimeServices.Invoke. As in UnityScript, a returned IEnumerator is started
		/// as a coroutine on the MonoBehaviour it was called on, and the Coroutine is returned instead.
		/// </summary>
		public static object Invoke(object target, string name, object[] args, Type scriptBaseType)
		{
			object result = RuntimeServices.Invoke(target, name, args);
			if (result is IEnumerator && target is UnityEngine.MonoBehaviour && scriptBaseType.IsInstanceOfType(target))
			{
				return ((UnityEngine.MonoBehaviour)target).StartCoroutine((IEnumerator)result);
			}
			return result;
		}
	}
}
