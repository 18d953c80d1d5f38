using System.Collections.Generic;
using System.Reflection;
using Player.Bg;

namespace RenriVo.Base
{
	/// <summary>
	/// Second copy of each building product table, taken at load, against which the first is
	/// checked before every request. Only the values held in SecureInt, SecureBool and
	/// SecureFloat (and lists of SecureInt) are copied deeply and compared; the other fields are
	/// shared or filled in later, so they are left out of the check.
	/// </summary>
	public static class BgSecure
	{
		private static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		public static BgProductTable Clone(BgProductTable table)
		{
			return CloneTable(table);
		}

		public static bool Check(BgProductTable table, BgProductTable copy)
		{
			return CheckTable(table, copy);
		}

		internal static T CloneTable<T>(T table) where T : class
		{
			T copy = (T)_memberwiseClone.Invoke(table, null);
			foreach (FieldInfo field in Fields(typeof(T)))
			{
				object value = field.GetValue(table);
				if (value is SecureInt || value is SecureBool || value is SecureFloat)
				{
					field.SetValue(copy, _memberwiseClone.Invoke(value, null));
				}
				else if (value is List<SecureInt>)
				{
					var list = new List<SecureInt>();
					foreach (SecureInt item in (List<SecureInt>)value)
					{
						list.Add((SecureInt)_memberwiseClone.Invoke(item, null));
					}
					field.SetValue(copy, list);
				}
			}
			return copy;
		}

		internal static bool CheckTable<T>(T table, T copy) where T : class
		{
			foreach (FieldInfo field in Fields(typeof(T)))
			{
				object a = field.GetValue(table);
				object b = field.GetValue(copy);
				if (a is SecureInt && ((SecureInt)a).value != ((SecureInt)b).value)
					return false;
				if (a is SecureBool && ((SecureBool)a).value != ((SecureBool)b).value)
					return false;
				if (a is SecureFloat && ((SecureFloat)a).value != ((SecureFloat)b).value)
					return false;
				if (a is List<SecureInt> || b is List<SecureInt>)
				{
					var listA = a as List<SecureInt>;
					var listB = b as List<SecureInt>;
					if (listA == null || listB == null || listA.Count != listB.Count)
						return false;
					for (int i = 0; i < listA.Count; i++)
					{
						if (listA[i].value != listB[i].value)
							return false;
					}
				}
			}
			return true;
		}

		private static FieldInfo[] Fields(System.Type type)
		{
			return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}
	}
}
