using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using FenbeVex.NetFx.Serialization;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Deserializers;

namespace DorneDex.Destination.Dropbox.Business
{
	/// <summary>
	/// Reads the core API's JSON answers into the older request classes' answer types: a property is
	/// read from the field its <see cref="XmlNameAttribute"/> names, else from its name in
	/// snake_case (IsDeleted from "is_deleted"); two properties may read the same field (Path and
	/// RemotePath both read "path"), and a field of another kind is converted (is_dir's true to
	/// the text "True").
	/// </summary>
	public class XmlNameJsonDeserializer : IDeserializer
	{
		public string RootElement { get; set; }

		public string Namespace { get; set; }

		public string DateFormat { get; set; }

		public T Deserialize<T>(IRestResponse response)
		{
			if (string.IsNullOrWhiteSpace(response.Content)) return default(T);
			return (T)Bind(JToken.Parse(response.Content), typeof(T));
		}

		private static object Bind(JToken token, Type type)
		{
			if (token == null || token.Type == JTokenType.Null)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type == typeof(string))
			{
				return token is JValue value ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString();
			}
			if (type.IsValueType)
			{
				return token.ToObject(type);
			}
			if (token is JArray array)
			{
				Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
				foreach (JToken element in array) list.Add(Bind(element, item));
				if (!type.IsArray) return list;
				Array result = Array.CreateInstance(item, list.Count);
				list.CopyTo(result, 0);
				return result;
			}
			if (token is JObject fields && !typeof(IEnumerable).IsAssignableFrom(type))
			{
				object instance = Activator.CreateInstance(type);
				foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
				{
					string name = property.GetCustomAttribute<XmlNameAttribute>()?.Name ?? SnakeCase(property.Name);
					if (fields.TryGetValue(name, out JToken field))
					{
						property.SetValue(instance, Bind(field, property.PropertyType));
					}
				}
				return instance;
			}
			return token.ToObject(type);
		}

		private static string SnakeCase(string name)
		{
			var text = new StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				if (char.IsUpper(name[i]) && i > 0) text.Append('_');
				text.Append(char.ToLowerInvariant(name[i]));
			}
			return text.ToString();
		}
	}
}
