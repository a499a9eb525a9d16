/*
 * Declares a struct pairing reflected MemberInfo with a Type and field flag, plus a parameterless
 * IJsonWrapper factory delegate.
 */
using System;
using System.Reflection;


namespace LitJson
{
	internal struct PropertyMetadata
	{
		public MemberInfo Info;
		public bool       IsField;
		public Type       Type;
	}
}


namespace LitJson
{
	public delegate IJsonWrapper WrapperFactory ();
}
