// Small working replacement for NSCommon.Dynamic, the maker's common library, which can't be had.
// It runs a public static method of a class in the host's assembly by its name.
using System;
using System.Reflection;

namespace NSCommon
{
	public class Dynamic
	{
		private Assembly assembly;

		/// <summary>
		/// The assembly is the host's, the one that holds its NSDynamic.NSRuntime class.
		/// </summary>
		public Dynamic(Assembly assembly)
		{
			this.assembly = assembly;
		}

		/// <summary>
		/// Throws when the type or the method is missing.
		/// </summary>
		public object ExecuteMethod(string sNamespace, string sClass, string sMethod, object[] parameters)
		{
			Type t = assembly.GetType(sNamespace + "." + sClass, true);
			MethodInfo mi = t.GetMethod(sMethod, BindingFlags.Public | BindingFlags.Static);

			if (mi == null)
			{
				throw new MissingMethodException(t.FullName, sMethod);
			}

			return mi.Invoke(null, parameters);
		}
	}
}
