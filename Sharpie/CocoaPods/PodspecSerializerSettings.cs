/*
 * Configures Json.NET to write podspecs as indented JSON, leaving out nulls, empty collections and
 * null FilePath values. A nested contract resolver decides per property whether it is emitted.
 * Write-only converters reduce Version, Platform and default-subspec entries to simple values.
 */
using System;
using System.Collections;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Sharpie.CocoaPods
{
	public class PodspecSerializerSettings : JsonSerializerSettings
	{

		public PodspecSerializerSettings() : base()
		{
			Formatting = Formatting.Indented;

			NullValueHandling = NullValueHandling.Ignore;

			ContractResolver = new ShouldSerializeContractResolver();
			Converters.Add(new TypeConverter<Version>(v => v.ToString()));
			Converters.Add(new TypeConverter<Platform>(v => v.ToString()));
		}

		class ShouldSerializeContractResolver : DefaultContractResolver
		{

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				// Collections are written only when they yield at least one item, and a null value
				// also gives false. Strings are IEnumerable too, so empty strings are dropped. The
				// value is re-read by reflection on each write.
				if (typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
					property.ShouldSerialize = instance =>
						(property.DeclaringType.GetProperty(property.PropertyName)
							.GetValue(instance) as IEnumerable)?
						.GetEnumerator().MoveNext() == true;
				if(property.PropertyType == typeof(FilePath))
					property.ShouldSerialize = instance => !((FilePath)property.DeclaringType.GetProperty(property.PropertyName).GetValue(instance)).IsNull;
				// Writes DefaultSubspecs entries as their names instead of full podspec objects.
				if(property.PropertyName == nameof(Podspec.DefaultSubspecs))
					property.ItemConverter = new	 TypeConverter<Podspec>(p => p.Name);
				return property;
			}
		}

		class TypeConverter<T> : JsonConverter
		{
			readonly Func<T, object> converter;

			public TypeConverter(Func<T, object> converter)
			{
				this.converter = converter;
			}
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				writer.WriteValue(converter((T)value));
			}

			/// <summary>
			/// These converters only serialize; reading through them throws.
			/// </summary>
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
				throw new NotSupportedException();

			public override bool CanConvert(Type objectType) =>
				typeof(T).IsAssignableFrom(objectType);
		}
	
	}
}
