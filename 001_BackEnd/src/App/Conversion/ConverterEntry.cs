using System;
using BackEnd.GalvovelLitJson;
using System.Collections.Generic;
using zGUB1vkCN6jLKPy9ol1;

namespace App.Conversion
{
	#region Embedded Types

	/// <summary>
	/// 지정한 형식으로 반환하기 위한 구조체
	/// </summary>
	internal struct ConverterEntry
	{
		#region Fields

		/// <summary>
		/// A default instance has a null targetType, null members and errorOnMissingMember false.
		/// </summary>
		private Type targetType;
		private bool errorOnMissingMember;
		private IDictionary<string, FieldMetadata> members;

		#endregion Fields

		#region Properties

		/// <summary>
		/// 타입 지정자
		/// </summary>
		public Type GetTargetType()
		{
			// A null type, including the default state, falls back to JsonData.
			if (targetType == null)
			{
				return typeof(JsonData);
			}
			return targetType;
		}

		/// <summary>
		/// 타입 지정자
		/// </summary>
		public void SetTargetType(Type a)
		{
			// This is a struct, so setters only change the copy they are called on.
			targetType = a;
		}

		/// <summary>
		/// 객체 내부의 모든 누락된 멤버를 오류로 처리
		/// </summary>
		public bool GetErrorOnMissingMember()
		{
			return errorOnMissingMember;
		}

		/// <summary>
		/// 객체 내부의 모든 누락된 멤버를 오류로 처리
		/// </summary>
		public void SetErrorOnMissingMember(bool a)
		{
			errorOnMissingMember = a;
		}

		/// <summary>
		/// LitJson 대상 객체
		/// </summary>
		public IDictionary<string, FieldMetadata> GetMembers()
		{
			// This is null until SetMembers is called.
			return members;
		}

		/// <summary>
		/// LitJson 대상 객체
		/// </summary>
		public void SetMembers(IDictionary<string, FieldMetadata> a)
		{
			members = a;
		}

		#endregion Properties
	}

	#endregion Embedded Types
}
