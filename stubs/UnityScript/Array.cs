// Stand-in for the UnityScript.Lang / Boo.Lang runtime (UnityScript.Lang.Array), written from its callers in src/.
using System.Collections;
using System.Collections.Generic;

namespace UnityScript.Lang
{
	/// <summary>
	/// UnityScript's growable, untyped list.
	/// </summary>
	public class Array : IEnumerable
	{
		private readonly List<object> items = new List<object>();

		public Array()
		{
		}

		public Array(params object[] items)
		{
			this.items.AddRange(items);
		}

		public Array(IEnumerable items)
		{
			foreach (object item in items)
			{
				this.items.Add(item);
			}
		}

		public static implicit operator Array(System.Array builtin)
		{
			return builtin == null ? null : new Array((IEnumerable)builtin);
		}

		public int length
		{
			get { return items.Count; }
		}

		public object this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		public void Add(object value)
		{
			items.Add(value);
		}

		/// <summary>
		/// A new Array holding this one's items followed by those of other; neither is changed.
		/// </summary>
		public Array Concat(IEnumerable other)
		{
			Array result = new Array((IEnumerable)items);
			foreach (object item in other)
			{
				result.items.Add(item);
			}
			return result;
		}

		/// <summary>
		/// Removes the last item and returns it.
		/// </summary>
		public object Pop()
		{
			int last = items.Count - 1;
			object value = items[last];
			items.RemoveAt(last);
			return value;
		}

		/// <summary>
		/// Removes the first item equal to value, if any.
		/// </summary>
		public void Remove(object value)
		{
			items.Remove(value);
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// A typed array of the items, each coerced to type (so an int item fills a float[]).
		/// </summary>
		public System.Array ToBuiltin(System.Type type)
		{
			System.Array builtin = System.Array.CreateInstance(type, items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				builtin.SetValue(Boo.Lang.Runtime.RuntimeServices.Coerce(items[i], type), i);
			}
			return builtin;
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
