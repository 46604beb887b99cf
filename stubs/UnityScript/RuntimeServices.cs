// Stand-in for the UnityScript.Lang / Boo.Lang runtime (Boo.Lang.Runtime.RuntimeServices), written from its callers in src/.
using System;
using System.Globalization;
using System.Numerics;
using System.Reflection;

namespace Boo.Lang.Runtime
{
	/// <summary>
	/// The late-bound operations that UnityScript compiles untyped code into, done by reflection.
	/// A Type given as target stands for its static members.
	/// </summary>
	public static class RuntimeServices
	{
		private const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// Calls the method called name whose parameters best fit args (exact types before
		/// subclasses before numeric conversions), the most derived one on a tie.
		/// </summary>
		public static object Invoke(object target, string name, object[] args)
		{
			Type type;
			BindingFlags flags;
			TargetOf(target, out type, out flags);
			MethodInfo best = null;
			int bestScore = -1;
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(flags))
				{
					if (method.Name != name || method.IsGenericMethodDefinition)
					{
						continue;
					}
					int score = Fit(method.GetParameters(), args);
					if (score > bestScore)
					{
						best = method;
						bestScore = score;
					}
				}
			}
			if (best == null)
			{
				throw new MissingMethodException(type.FullName, name);
			}
			ParameterInfo[] parameters = best.GetParameters();
			object[] callArgs = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				callArgs[i] = Coerce(args[i], parameters[i].ParameterType);
			}
			return best.Invoke(best.IsStatic ? null : target, BindingFlags.DoNotWrapExceptions, null, callArgs, null);
		}

		/// <summary>
		/// Reads the property or field called name.
		/// </summary>
		public static object GetProperty(object target, string name)
		{
			MemberInfo member = FindProperty(target, name);
			object instance = target is Type ? null : target;
			if (member is PropertyInfo)
			{
				return ((PropertyInfo)member).GetValue(instance);
			}
			return ((FieldInfo)member).GetValue(instance);
		}

		/// <summary>
		/// Writes the property or field called name, the value coerced to its type.
		/// </summary>
		public static object SetProperty(object target, string name, object value)
		{
			MemberInfo member = FindProperty(target, name);
			object instance = target is Type ? null : target;
			if (member is PropertyInfo)
			{
				PropertyInfo property = (PropertyInfo)member;
				property.SetValue(instance, Coerce(value, property.PropertyType));
			}
			else
			{
				FieldInfo field = (FieldInfo)member;
				field.SetValue(instance, Coerce(value, field.FieldType));
			}
			return value;
		}

		/// <summary>
		/// value as toType: unchanged when it already is one, numbers converted between numeric
		/// types, arrays converted item by item; anything else is an InvalidCastException.
		/// </summary>
		public static object Coerce(object value, Type toType)
		{
			if (value == null || toType.IsInstanceOfType(value))
			{
				return value;
			}
			if (IsNumeric(value.GetType()) && IsNumeric(toType))
			{
				return Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
			}
			if (toType.IsArray && value is UnityScript.Lang.Array)
			{
				return ((UnityScript.Lang.Array)value).ToBuiltin(toType.GetElementType());
			}
			if (toType.IsArray && value is System.Array)
			{
				return new UnityScript.Lang.Array((System.Array)value).ToBuiltin(toType.GetElementType());
			}
			throw new InvalidCastException("Cannot cast " + value.GetType().FullName + " to " + toType.FullName + ".");
		}

		public static int UnboxInt32(object value)
		{
			return value is int ? (int)value : Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		public static float UnboxSingle(object value)
		{
			return value is float ? (float)value : Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		public static bool UnboxBoolean(object value)
		{
			return value is bool ? (bool)value : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// UnityScript truth: null, false, zero and a destroyed UnityEngine.Object are false.
		/// </summary>
		public static bool ToBool(object value)
		{
			if (value == null)
			{
				return false;
			}
			if (value is bool)
			{
				return (bool)value;
			}
			if (value is UnityEngine.Object)
			{
				return (UnityEngine.Object)value;
			}
			if (IsNumeric(value.GetType()))
			{
				return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
			}
			return true;
		}

		/// <summary>
		/// lhs op rhs for an operator method name such as "op_Addition". Two numbers are promoted as
		/// UnityScript does (double over float over long over int, so int / int stays an integer
		/// division); "op_Addition" with a string joins the two; otherwise the operands' own operator
		/// method is called.
		/// </summary>
		public static object InvokeBinaryOperator(string operatorName, object lhs, object rhs)
		{
			if (lhs != null && rhs != null && IsNumeric(lhs.GetType()) && IsNumeric(rhs.GetType()))
			{
				TypeCode l = Type.GetTypeCode(lhs.GetType());
				TypeCode r = Type.GetTypeCode(rhs.GetType());
				if (l == TypeCode.Double || r == TypeCode.Double || l == TypeCode.Decimal || r == TypeCode.Decimal)
				{
					return Arithmetic(operatorName, Convert.ToDouble(lhs, CultureInfo.InvariantCulture), Convert.ToDouble(rhs, CultureInfo.InvariantCulture));
				}
				if (l == TypeCode.Single || r == TypeCode.Single)
				{
					return Arithmetic(operatorName, Convert.ToSingle(lhs, CultureInfo.InvariantCulture), Convert.ToSingle(rhs, CultureInfo.InvariantCulture));
				}
				if (l == TypeCode.Int64 || r == TypeCode.Int64 || l == TypeCode.UInt64 || r == TypeCode.UInt64 || l == TypeCode.UInt32 || r == TypeCode.UInt32)
				{
					return Arithmetic(operatorName, Convert.ToInt64(lhs, CultureInfo.InvariantCulture), Convert.ToInt64(rhs, CultureInfo.InvariantCulture));
				}
				return Arithmetic(operatorName, Convert.ToInt32(lhs, CultureInfo.InvariantCulture), Convert.ToInt32(rhs, CultureInfo.InvariantCulture));
			}
			if (operatorName == "op_Addition" && (lhs is string || rhs is string))
			{
				return string.Concat(lhs, rhs);
			}
			object[] args = new object[] { lhs, rhs };
			foreach (object operand in args)
			{
				if (operand == null)
				{
					continue;
				}
				foreach (MethodInfo method in operand.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
				{
					if (method.Name == operatorName && Fit(method.GetParameters(), args) >= 0)
					{
						ParameterInfo[] parameters = method.GetParameters();
						object[] callArgs = new object[] { Coerce(lhs, parameters[0].ParameterType), Coerce(rhs, parameters[1].ParameterType) };
						return method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, callArgs, null);
					}
				}
			}
			throw new InvalidOperationException("No operator " + operatorName + " for " + Describe(lhs) + " and " + Describe(rhs) + ".");
		}

		private static void TargetOf(object target, out Type type, out BindingFlags flags)
		{
			if (target is Type)
			{
				type = (Type)target;
				flags = AnyMember | BindingFlags.Static;
			}
			else
			{
				type = target.GetType();
				flags = AnyMember | BindingFlags.Static | BindingFlags.Instance;
			}
		}

		private static MemberInfo FindProperty(object target, string name)
		{
			Type type;
			BindingFlags flags;
			TargetOf(target, out type, out flags);
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (PropertyInfo property in t.GetProperties(flags))
				{
					if (property.Name == name && property.GetIndexParameters().Length == 0)
					{
						return property;
					}
				}
				FieldInfo field = t.GetField(name, flags);
				if (field != null)
				{
					return field;
				}
			}
			throw new MissingMemberException(type.FullName, name);
		}

		/// <summary>
		/// How well args fit the parameters: -1 when they do not, else higher for closer types.
		/// </summary>
		private static int Fit(ParameterInfo[] parameters, object[] args)
		{
			if (parameters.Length != args.Length)
			{
				return -1;
			}
			int score = 0;
			for (int i = 0; i < args.Length; i++)
			{
				Type parameterType = parameters[i].ParameterType;
				object arg = args[i];
				if (arg == null)
				{
					if (parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null)
					{
						return -1;
					}
					score += 2;
				}
				else if (arg.GetType() == parameterType)
				{
					score += 3;
				}
				else if (parameterType.IsInstanceOfType(arg))
				{
					score += 2;
				}
				else if (IsNumeric(arg.GetType()) && IsNumeric(parameterType))
				{
					score += 1;
				}
				else
				{
					return -1;
				}
			}
			return score;
		}

		private static bool IsNumeric(Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return !type.IsEnum;
				default:
					return false;
			}
		}

		private static T Arithmetic<T>(string operatorName, T lhs, T rhs) where T : INumber<T>
		{
			switch (operatorName)
			{
				case "op_Addition":
					return lhs + rhs;
				case "op_Subtraction":
					return lhs - rhs;
				case "op_Multiply":
					return lhs * rhs;
				case "op_Division":
					return lhs / rhs;
				case "op_Modulus":
					return lhs % rhs;
				default:
					throw new InvalidOperationException("No operator " + operatorName + " for " + typeof(T).Name + ".");
			}
		}

		private static string Describe(object value)
		{
			return value == null ? "null" : value.GetType().FullName;
		}
	}
}
