// Stand-in for the UnityScript.Lang / Boo.Lang runtime (UnityScript.Lang.Extensions), written from its callers in src/.
namespace UnityScript.Lang
{
	public static class Extensions
	{
		/// <summary>
		/// UnityScript's array.length on a built-in array.
		/// </summary>
		public static int get_length(System.Array a)
		{
			return a.Length;
		}
	}
}
