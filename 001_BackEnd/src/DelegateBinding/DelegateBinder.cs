using System;
using System.Reflection;
using IvCaiTu9FQ9KpTNX8N5T;

namespace DelegateBinding
{
	internal class DelegateBinder
	{
		internal delegate void ObjectHandler(object o);

		internal static Module HostModule;

		public DelegateBinder()
		{
			Initializer.WdFunbAYVA3();
		}

		static DelegateBinder()
		{
			Initializer.WdFunbAYVA3();
			HostModule = typeof(DelegateBinder).Assembly.ManifestModule;
		}

		/// <summary>
		/// Adding 0x02000000 turns the row number into a TypeDef token, so typemdt 5 resolves token
		/// 0x02000005.
		/// </summary>
		internal static void BindDelegates(int typemdt)
		{
			Type t = HostModule.ResolveType(33554432 + typemdt);
			FieldInfo[] fields = t.GetFields();
			foreach (FieldInfo fieldInfo in fields)
			{
				// A field token 0x04000007 plus 0x06000000 gives 0x0A000007, a MemberRef token
				// with the same row number.
				MethodInfo methodInfo = (MethodInfo)HostModule.ResolveMethod(fieldInfo.MetadataToken + 100663296);
				// The delegate is created from t, so each field must be typed as t itself.
				fieldInfo.SetValue(null, Delegate.CreateDelegate(t, methodInfo));
			}
		}
	}
}
