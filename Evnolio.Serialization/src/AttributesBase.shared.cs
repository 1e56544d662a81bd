/*
 * Declares the attributes that mark fields and properties for serialization, all deriving from one
 * abstract base so they can be found together; each may be applied at most once to a member.
 */
using System;

namespace Evnolio.Serialization
{

	public abstract class SerializationAttribute : Attribute
	{ }

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class JsonExtensionDataAttribute : SerializationAttribute
	{ }

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class JsonPropertyAttribute : SerializationAttribute
	{
		/// <summary>
		/// Name and flag are fixed at construction, since the setters are private.
		/// </summary>
		public JsonPropertyAttribute(string name, bool ignoreNullValue = false)
		{
			Name = name;
			IgnoreNullValue = ignoreNullValue;
		}

		public string Name
		{
			get;
			private set;
		}

		public bool IgnoreNullValue
		{
			get;
			private set;
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class JsonIgnoreAttribute : SerializationAttribute
	{ }
}
