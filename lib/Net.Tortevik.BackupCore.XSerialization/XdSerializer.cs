using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Net.Tortevik.BackupCore.XSerialization
{
	/// <summary>
	/// Writes objects as XML and reads them back, for the settings the program keeps (jobs,
	/// connections, destinations). Only the properties marked with the System.Xml.Serialization
	/// attributes take part: [XmlAttribute] as an attribute, [XmlElement] as a child element,
	/// [XmlArray]/[XmlArrayItem] as a list of item elements. [XmlIgnore] and [XmlNotSerialized]
	/// leave a property out, [XmlDataType] names the class to create for a property typed by an
	/// interface, [XmlDefaultValue] gives the value of a property that the XML does not hold, and
	/// [XmlEncryption] keeps the value protected (see <see cref="EncryptProtectedProperties"/>).
	/// <para>
	/// When the object in a place is not of the declared type, its element carries the attribute
	/// Type in the namespace <see cref="XmlNamespace"/> with the class's name; a reader may answer
	/// other names (like "dst:Folder") through <see cref="GetArrayItemType"/>. A null in a list or
	/// at the root is an element with Nil="true" in that namespace.
	/// </para>
	/// </summary>
	public class XdSerializer : IDisposable
	{
		/// <summary>
		/// Reading looks up Type and Nil in this namespace, so changing it hides those attributes
		/// in XML already saved.
		/// </summary>
		public const string XmlNamespace = "http://www.tortevik.net/2012/XMLSchema";
		public const string TypeAttributeName = "Type";
		public const string NilAttributeName = "Nil";
		public const string DefaultItemName = "Item";
		/// <summary>Marks a protected value when no <see cref="DefaultProtectedPrefix"/> is set.</summary>
		public const string StandardProtectedPrefix = "protected:";
		private const string NamespacePrefix = "xd";

		private enum MemberKind
		{
			Attribute,
			Element,
			Array
		}

		/// <summary>
		/// One serialized property, resolved from its attributes once per type.
		/// </summary>
		private sealed class Member
		{
			public PropertyInfo Property;
			public string Name;
			public MemberKind Kind;
			public Type DataType;
			public string ItemName;
			public Type ItemType;
			public bool HasDefault;
			public object Default;
			public string ProtectName;
		}

		/// <summary>
		/// Shared by all instances because the members depend only on the type.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, Member[]> MembersCache = new ConcurrentDictionary<Type, Member[]>();

		/// <summary>
		/// Keyed by protected name. Each protector is created on first use and disposed with this
		/// serializer.
		/// </summary>
		private readonly Dictionary<string, IPropertyProtector> _protectors = new Dictionary<string, IPropertyProtector>();

		public XdSerializer(bool encryptProtectedProperties)
		{
			EncryptProtectedProperties = encryptProtectedProperties;
		}

		/// <summary>
		/// When true, the values of [XmlEncryption] properties are written protected (the prefix
		/// followed by the protector's text); when false, they are written as they are. Reading
		/// unprotects every value that starts with the prefix, whatever this says.
		/// </summary>
		public bool EncryptProtectedProperties { get; set; }

		/// <summary>The text that starts a protected value; <see cref="StandardProtectedPrefix"/> when empty.</summary>
		public string DefaultProtectedPrefix { get; set; }

		/// <summary>Raised for every list item and every element with a Type attribute while reading.</summary>
		public event EventHandler<ReaderEventArgs<Type>> GetArrayItemType;

		/// <summary>Raised once per protected name, the first time it is needed.</summary>
		public event EventHandler<CreatePropertyProtectorsEventArgs> CreatePropertyProtectors;

		private string Prefix
		{
			get { return string.IsNullOrEmpty(DefaultProtectedPrefix) ? StandardProtectedPrefix : DefaultProtectedPrefix; }
		}

		#region Writing
		public void WriteXml<T>(XmlWriter writer, T data, string root = null)
		{
			if (writer == null)
				throw new ArgumentNullException(nameof(writer));
			// The runtime class names the root, so WriteXml<IFoo>(obj) is named after obj's class.
			// A null data value uses T.
			var type = data == null ? typeof(T) : data.GetType();
			WriteValue(writer, string.IsNullOrEmpty(root) ? RootName(type) : root, data, typeof(T));
		}

		private static string RootName(Type type)
		{
			var rootAttribute = (XmlRootAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute), true);
			// A generic name loses its arity suffix: List`1 becomes List.
			return !string.IsNullOrEmpty(rootAttribute?.ElementName)
				? rootAttribute.ElementName
				: XmlConvert.EncodeLocalName(type.IsGenericType ? type.Name.Substring(0, type.Name.IndexOf('`')) : type.Name);
		}

		private void WriteValue(XmlWriter writer, string name, object value, Type declaredType)
		{
			writer.WriteStartElement(name);
			if (value == null)
			{
				// A null is still an element, so nulls in lists keep their place when read back.
				writer.WriteAttributeString(NamespacePrefix, NilAttributeName, XmlNamespace, "true");
				writer.WriteEndElement();
				return;
			}

			var type = value.GetType();
			// Type is written only when the runtime class differs from the declared one, with a
			// nullable's value counting as its declared type.
			if (type != declaredType && type != Nullable.GetUnderlyingType(declaredType))
				writer.WriteAttributeString(NamespacePrefix, TypeAttributeName, XmlNamespace, TypeName(type));

			if (IsSimple(type))
				writer.WriteString(ToText(value));
			else if (IsCollection(type))
				WriteItems(writer, (IEnumerable)value, ItemTypeOf(type), DefaultItemName);
			else
				WriteObject(writer, value, type);
			writer.WriteEndElement();
		}

		private void WriteObject(XmlWriter writer, object obj, Type type)
		{
			var members = GetMembers(type);
			// Attributes must come before any child element, so the attribute members are written
			// first.
			foreach (var member in members.Where(m => m.Kind == MemberKind.Attribute))
			{
				var value = member.Property.GetValue(obj);
				// A null member is omitted. On reading it keeps what the object holds, or gets its
				// XmlDefaultValue.
				if (value != null)
					writer.WriteAttributeString(member.Name, ProtectText(type, member, ToText(value)));
			}

			foreach (var member in members.Where(m => m.Kind != MemberKind.Attribute))
			{
				var value = member.Property.GetValue(obj);
				if (value == null)
					continue;
				if (IsSimple(value.GetType()))
				{
					writer.WriteElementString(member.Name, ProtectText(type, member, ToText(value)));
				}
				else if (member.Kind == MemberKind.Array || IsCollection(member.DataType))
				{
					writer.WriteStartElement(member.Name);
					WriteItems(writer, (IEnumerable)value, member.ItemType, member.ItemName);
					writer.WriteEndElement();
				}
				else
				{
					WriteValue(writer, member.Name, value, member.DataType);
				}
			}
		}

		private void WriteItems(XmlWriter writer, IEnumerable items, Type itemType, string itemName)
		{
			foreach (var item in items)
				WriteValue(writer, itemName, item, itemType);
		}

		private static string TypeName(Type type)
		{
			// Written without version or key, so the name still resolves after the assembly's
			// version changes.
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}
		#endregion

		#region Reading
		public T ReadXml<T>(XmlReader reader)
		{
			var value = default(T);
			ReadXml(reader, ref value);
			return value;
		}

		/// <summary>
		/// Reads the element the reader stands on (or the document's root) into
		/// <paramref name="value"/>: an object already there is filled in place when the XML does
		/// not name another class; otherwise a new one is made.
		/// </summary>
		public void ReadXml<T>(XmlReader reader, ref T value)
		{
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));
			if (reader.MoveToContent() != XmlNodeType.Element)
				throw new XmlException("The XML holds no element to read.");
			var result = ReadValue(reader, typeof(T), value, false);
			value = result == null ? default(T) : (T)result;
		}

		private object ReadValue(XmlReader reader, Type declaredType, object existing, bool isItem)
		{
			// Nil skips the whole element and yields null, even over an existing value.
			if (reader.GetAttribute(NilAttributeName, XmlNamespace) == "true")
			{
				reader.Skip();
				return null;
			}

			var type = ResolveType(reader, declaredType, existing, isItem);
			if (IsSimple(type))
				return FromText(reader.ReadElementContentAsString(), type);
			if (IsCollection(type))
				return BuildCollection(type, existing, ReadItems(reader, ItemTypeOf(type), type), out _);

			// An existing object of the right class is filled in place, so members the XML omits
			// keep their values.
			var obj = existing != null && type.IsInstanceOfType(existing) ? existing : Create(type);
			ReadObject(reader, obj, type);
			return obj;
		}

		private Type ResolveType(XmlReader reader, Type declaredType, object existing, bool isItem)
		{
			var typeName = reader.GetAttribute(TypeAttributeName, XmlNamespace);
			Type type = null;
			if (!string.IsNullOrEmpty(typeName))
				type = FindType(typeName);
			// Items and typed elements go through GetArrayItemType. The handler's Result, possibly
			// null, decides the class.
			if (isItem || !string.IsNullOrEmpty(typeName))
			{
				var e = new ReaderEventArgs<Type>(reader, type);
				GetArrayItemType?.Invoke(this, e);
				type = e.Result;
			}

			// Names starting with "dst:" are left to the handler. When it gives none, the declared
			// or existing type is used instead of failing.
			if (type == null && !string.IsNullOrEmpty(typeName) && !typeName.StartsWith("dst:", StringComparison.Ordinal))
				throw new XmlException($"The class \"{typeName}\" named in the XML is not known.");
			// With no class from the XML, an existing object fixes the class of an interface,
			// abstract or object-typed place.
			if (type == null)
				type = existing != null && (declaredType.IsInterface || declaredType.IsAbstract || declaredType == typeof(object))
					? existing.GetType()
					: declaredType;
			// Nullable<T> is read as T. A missing value arrives only through Nil.
			return Nullable.GetUnderlyingType(type) ?? type;
		}

		private static Type FindType(string typeName)
		{
			// Tries the assembly-qualified name first, then the full name in every assembly
			// already loaded, ignoring the assembly part.
			var type = Type.GetType(typeName, false);
			if (type != null)
				return type;
			var fullName = typeName.Split(',')[0].Trim();
			return AppDomain.CurrentDomain.GetAssemblies()
				.Select(a => a.GetType(fullName, false))
				.FirstOrDefault(t => t != null);
		}

		private void ReadObject(XmlReader reader, object obj, Type type)
		{
			var members = GetMembers(type);
			// Records the members present in the XML, so the defaults below go only to absent
			// ones.
			var read = new HashSet<Member>();
			foreach (var member in members.Where(m => m.Kind == MemberKind.Attribute))
			{
				var text = reader.GetAttribute(member.Name);
				if (text != null)
				{
					SetSimple(obj, type, member, text);
					read.Add(member);
				}
			}

			// An empty element has no end tag, and one Read moves past it.
			if (reader.IsEmptyElement)
			{
				reader.Read();
			}
			else
			{
				reader.Read();
				while (true)
				{
					var nodeType = reader.MoveToContent();
					if (nodeType == XmlNodeType.EndElement)
					{
						reader.Read();
						break;
					}

					// Text, comments and other non-element nodes between members are skipped.
					if (nodeType != XmlNodeType.Element)
					{
						reader.Skip();
						continue;
					}

					// Unknown elements are skipped, so extra elements do not stop reading.
					var member = members.FirstOrDefault(m => m.Kind != MemberKind.Attribute && m.Name == reader.LocalName);
					if (member == null)
					{
						reader.Skip();
						continue;
					}

					ReadMember(reader, obj, type, member);
					read.Add(member);
				}
			}

			// Defaults are applied last, and only to members the XML lacked. Read-only properties
			// are left alone.
			foreach (var member in members.Where(m => m.HasDefault && !read.Contains(m) && m.Property.CanWrite))
				member.Property.SetValue(obj, ToPropertyValue(member.Default, member.Property.PropertyType));
		}

		private void ReadMember(XmlReader reader, object obj, Type ownerType, Member member)
		{
			if (IsSimple(member.DataType))
			{
				SetSimple(obj, ownerType, member, reader.ReadElementContentAsString());
				return;
			}

			// The current value is passed on so collections and objects can be filled in place.
			var current = member.Property.GetValue(obj);
			object value;
			if (member.Kind == MemberKind.Array || IsCollection(member.DataType))
			{
				var items = ReadItems(reader, member.ItemType, member.DataType);
				value = BuildCollection(member.DataType, current, items, out var filledInPlace);
				// A collection filled in place needs no setter, so get-only collection properties
				// still read.
				if (filledInPlace)
					return;
			}
			else
			{
				value = ReadValue(reader, member.DataType, current, false);
			}

			if (member.Property.CanWrite)
				member.Property.SetValue(obj, value);
		}

		private List<object> ReadItems(XmlReader reader, Type itemType, Type collectionType)
		{
			var items = new List<object>();
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return items;
			}

			reader.Read();
			while (true)
			{
				var nodeType = reader.MoveToContent();
				if (nodeType == XmlNodeType.EndElement)
				{
					reader.Read();
					return items;
				}

				// Every child element is one item, whatever its name. ItemName is not checked on
				// reading.
				if (nodeType == XmlNodeType.Element)
					items.Add(ReadValue(reader, itemType, null, true));
				else
					reader.Skip();
			}
		}

		/// <summary>
		/// Puts the items read into a collection of the declared type: an array; the collection
		/// already there, cleared first (<paramref name="filledInPlace"/>); or a new one (a List
		/// for an interface).
		/// </summary>
		private static object BuildCollection(Type collectionType, object current, List<object> items, out bool filledInPlace)
		{
			filledInPlace = false;
			if (collectionType.IsArray)
			{
				var array = Array.CreateInstance(collectionType.GetElementType(), items.Count);
				for (var i = 0; i < items.Count; i++)
					array.SetValue(items[i], i);
				return array;
			}

			// An array held by a non-array member is not reused, since its size is fixed.
			if (current != null && !(current is Array) && TryFill(current, items))
			{
				filledInPlace = true;
				return current;
			}

			// An interface or abstract type gets a List of its item type: IEnumerable<string>
			// becomes List<string>.
			var concrete = collectionType.IsInterface || collectionType.IsAbstract
				? typeof(List<>).MakeGenericType(ItemTypeOf(collectionType))
				: collectionType;
			var collection = Activator.CreateInstance(concrete, true);
			if (!TryFill(collection, items))
				throw new InvalidOperationException($"Can't fill a collection of type {concrete}.");
			return collection;
		}

		private static bool TryFill(object collection, List<object> items)
		{
			if (collection is IList list)
			{
				// A fixed-size or read-only list can't be cleared, so the caller makes a new
				// collection instead.
				if (list.IsReadOnly || list.IsFixedSize)
					return false;
				list.Clear();
				foreach (var item in items)
					list.Add(item);
				return true;
			}

			// Collections that are not IList, such as HashSet<T>, are filled through
			// ICollection<T> by reflection.
			var collectionInterface = collection.GetType().GetInterfaces()
				.FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
			if (collectionInterface == null || (bool)collectionInterface.GetProperty("IsReadOnly").GetValue(collection))
				return false;
			collectionInterface.GetMethod("Clear").Invoke(collection, null);
			var add = collectionInterface.GetMethod("Add");
			foreach (var item in items)
				add.Invoke(collection, new[] { item });
			return true;
		}

		private void SetSimple(object obj, Type ownerType, Member member, string text)
		{
			if (member.Property.CanWrite)
				member.Property.SetValue(obj, FromText(UnprotectText(ownerType, member, text), member.Property.PropertyType));
		}

		private static object Create(Type type)
		{
			if (type.IsInterface || type.IsAbstract)
				throw new InvalidOperationException($"Can't create an object of type {type}: the XML names no class for it.");
			// Passing true allows non-public parameterless constructors.
			return Activator.CreateInstance(type, true);
		}
		#endregion

		#region Protection
		private string ProtectText(Type ownerType, Member member, string text)
		{
			// Null stays null. With encryption off, the clear text is written.
			if (member.ProtectName == null || !EncryptProtectedProperties || text == null)
				return text;
			return Prefix + GetProtector(ownerType, member.ProtectName).Protect(text);
		}

		private string UnprotectText(Type ownerType, Member member, string text)
		{
			// Only text starting with the prefix is unprotected, so values saved as clear text
			// still read.
			if (member.ProtectName == null || text == null || !text.StartsWith(Prefix, StringComparison.Ordinal))
				return text;
			return GetProtector(ownerType, member.ProtectName).Unprotect(text.Substring(Prefix.Length));
		}

		private IPropertyProtector GetProtector(Type ownerType, string name)
		{
			// The lock keeps creation once per name if the serializer is shared across threads.
			// The event is raised under it.
			lock (_protectors)
			{
				if (!_protectors.TryGetValue(name, out var protector))
				{
					var e = new CreatePropertyProtectorsEventArgs(ownerType, name);
					CreatePropertyProtectors?.Invoke(this, e);
					// Keyed by name alone, so a later owner type with the same name gets the
					// protector made for the first. With no protector given,
					// DataProtectionPropertyProtector is used.
					protector = e.Protector ?? new DataProtectionPropertyProtector(name);
					_protectors.Add(name, protector);
				}

				return protector;
			}
		}
		#endregion

		#region Members and values
		private static Member[] GetMembers(Type type)
		{
			// An overridden or hidden property appears once per declaring type. The most derived
			// one is kept.
			return MembersCache.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.GetIndexParameters().Length == 0)
				.GroupBy(p => p.Name)
				.Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First())
				.Select(CreateMember)
				.Where(m => m != null)
				.ToArray());
		}

		private static int Depth(Type type)
		{
			var depth = 0;
			// Counts the chain of base types, so a deeper class gets a larger number. object is 1.
			for (var t = type; t != null; t = t.BaseType)
				depth++;
			return depth;
		}

		/// <summary>
		/// The first attribute of the kind on the property, or on the property it overrides (an
		/// attribute on an abstract or virtual property holds for its overrides).
		/// </summary>
		private static TAttribute Find<TAttribute>(PropertyInfo property) where TAttribute : Attribute
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			for (var type = property.DeclaringType; type != null; type = type.BaseType)
			{
				var declared = type.GetProperty(property.Name, flags);
				if (declared == null)
					continue;
				var attribute = declared.GetCustomAttributes(typeof(TAttribute), false).OfType<TAttribute>().FirstOrDefault();
				if (attribute != null)
					return attribute;
				var accessor = declared.GetGetMethod(true) ?? declared.GetSetMethod(true);
				// Stops at a property that is not an override, so a new property does not take the
				// attributes of the one it hides.
				if (accessor == null || !accessor.IsVirtual || accessor.GetBaseDefinition() == accessor)
					break;
			}

			return null;
		}

		private static Member CreateMember(PropertyInfo property)
		{
			if (Find<XmlIgnoreAttribute>(property) != null || Find<XmlNotSerializedAttribute>(property) != null)
				return null;

			var member = new Member { Property = property };
			var attribute = Find<XmlAttributeAttribute>(property);
			var element = Find<XmlElementAttribute>(property);
			var array = Find<XmlArrayAttribute>(property);
			var arrayItem = Find<XmlArrayItemAttribute>(property);
			// Precedence is XmlAttribute, then array, then XmlElement. A property with none of
			// these is not serialized.
			if (attribute != null)
			{
				member.Kind = MemberKind.Attribute;
				member.Name = string.IsNullOrEmpty(attribute.AttributeName) ? property.Name : attribute.AttributeName;
			}
			else if (array != null || arrayItem != null)
			{
				member.Kind = MemberKind.Array;
				member.Name = string.IsNullOrEmpty(array?.ElementName) ? property.Name : array.ElementName;
			}
			else if (element != null)
			{
				member.Kind = MemberKind.Element;
				member.Name = string.IsNullOrEmpty(element.ElementName) ? property.Name : element.ElementName;
			}
			else
			{
				return null;
			}

			// XmlDataType replaces the property type here, so it also decides the item type below.
			member.DataType = Find<XmlDataTypeAttribute>(property)?.DataType ?? property.PropertyType;
			member.ItemName = string.IsNullOrEmpty(arrayItem?.ElementName) ? DefaultItemName : arrayItem.ElementName;
			member.ItemType = arrayItem?.Type ?? ItemTypeOf(member.DataType);
			member.ProtectName = Find<XmlEncryptionAttribute>(property)?.Name;

			var defaultValue = Find<XmlDefaultValueAttribute>(property);
			if (defaultValue != null)
			{
				member.HasDefault = true;
				// With a SourceType, Value names a static field or property holding the default.
				// It is read once, when the members are cached.
				member.Default = defaultValue.SourceType == null
					? defaultValue.Value
					: ReadStatic(defaultValue.SourceType, Convert.ToString(defaultValue.Value, CultureInfo.InvariantCulture));
			}

			return member;
		}

		private static object ReadStatic(Type sourceType, string name)
		{
			const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			var field = sourceType.GetField(name, flags);
			if (field != null)
				return field.GetValue(null);
			var property = sourceType.GetProperty(name, flags);
			if (property != null)
				return property.GetValue(null);
			throw new InvalidOperationException($"{sourceType} has no static member \"{name}\" for a default value.");
		}

		private static bool IsSimple(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			// byte[] counts as simple, written as base64, so it is never treated as a collection
			// of bytes.
			return type.IsPrimitive || type.IsEnum || type == typeof(char) || type == typeof(string) || type == typeof(decimal)
				|| type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan)
				|| type == typeof(Guid) || type == typeof(byte[]) || type == typeof(Uri) || type == typeof(Version);
		}

		private static bool IsCollection(Type type)
		{
			// string and byte[] are enumerable but are written as text.
			return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type) && !IsSimple(type);
		}

		private static Type ItemTypeOf(Type collectionType)
		{
			if (collectionType.IsArray)
				return collectionType.GetElementType();
			var enumerable = collectionType.IsGenericType && collectionType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
				? collectionType
				: collectionType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
			// A non-generic collection gives object items.
			return enumerable?.GetGenericArguments()[0] ?? typeof(object);
		}

		private static string ToText(object value)
		{
			switch (value)
			{
				case string s: return s;
				case bool b: return XmlConvert.ToString(b);
				// A char is written as its code number: 'A' becomes 65.
				case char c: return ((int)c).ToString(CultureInfo.InvariantCulture);
				// RoundtripKind keeps the DateTimeKind, so UTC is written with Z.
				case DateTime d: return XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind);
				case DateTimeOffset o: return XmlConvert.ToString(o);
				case TimeSpan t: return XmlConvert.ToString(t);
				case byte[] bytes: return Convert.ToBase64String(bytes);
				case Uri uri: return uri.OriginalString;
				// Written as names, not numbers. Flags combinations become comma lists, which
				// Enum.Parse reads back.
				case Enum e: return e.ToString();
				// Invariant culture, so 1.5 reads back the same on any machine and never as 1,5.
				case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
				default: return value.ToString();
			}
		}

		private static object FromText(string text, Type type)
		{
			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				// Empty text for a nullable property is null.
				if (string.IsNullOrEmpty(text))
					return null;
				type = underlying;
			}

			if (type == typeof(string) || type == typeof(object))
				return text;
			// Case-insensitive, and numeric text is accepted too.
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			if (type == typeof(char))
				return (char)int.Parse(text, CultureInfo.InvariantCulture);
			if (type == typeof(bool))
				return bool.TryParse(text, out var b) ? b : XmlConvert.ToBoolean(text);
			if (type == typeof(DateTime))
				return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
			if (type == typeof(DateTimeOffset))
				return XmlConvert.ToDateTimeOffset(text);
			// Reads both ISO durations (P1D, as ToText writes them) and the invariant form
			// (1.00:00:00).
			if (type == typeof(TimeSpan))
				return text.StartsWith("P", StringComparison.Ordinal) || text.StartsWith("-P", StringComparison.Ordinal)
					? XmlConvert.ToTimeSpan(text)
					: TimeSpan.Parse(text, CultureInfo.InvariantCulture);
			if (type == typeof(Guid))
				return new Guid(text);
			if (type == typeof(byte[]))
				return Convert.FromBase64String(text);
			if (type == typeof(Uri))
				return new Uri(text, UriKind.RelativeOrAbsolute);
			if (type == typeof(Version))
				return Version.Parse(text);
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		private static object ToPropertyValue(object value, Type propertyType)
		{
			if (value == null)
				return null;
			var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
			// A default already of the property's type is used as given. Strings go through
			// FromText, and numbers map to enums by value.
			if (type.IsInstanceOfType(value))
				return value;
			if (value is string text)
				return FromText(text, propertyType);
			if (type.IsEnum)
				return Enum.ToObject(type, value);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
		#endregion

		/// <summary>
		/// Disposes only the protectors that are IDisposable. The static member cache stays.
		/// </summary>
		public void Dispose()
		{
			lock (_protectors)
			{
				foreach (var protector in _protectors.Values.OfType<IDisposable>())
					protector.Dispose();
				_protectors.Clear();
			}
		}
	}
}
