using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// An enum value with its display text ([Description] of the member, else its name), as
	/// lists and selections bind it. Two models are equal when their values are; a value converts
	/// to a model implicitly.
	/// </summary>
	public class EnumModel<T> : IEnumModel, IEquatable<EnumModel<T>> where T : struct
	{
		public EnumModel()
			: this(default(T))
		{
		}

		public EnumModel(T value)
		{
			Value = value;
		}

		public T Value { get; }

		object IEnumModel.Value => Value;

		public string Text => GetText(Value);

		public string DisplayText => Text;

		/// <summary>
		/// The short text (resource "Enum_{Type}_{Member}_ShortText"), else the text.
		/// </summary>
		public string DisplayShortText => GetResourceText(Value, "ShortText") ?? Text;

		/// <summary>
		/// One model for each member of the enum, in the order of their values.
		/// </summary>
		public static IEnumerable<EnumModel<T>> EnumerateModels()
		{
			return Enum.GetValues(typeof(T)).Cast<T>().Distinct().Select(x => new EnumModel<T>(x));
		}

		/// <summary>
		/// The member's text: resource "Enum_{Type}_{Member}_Text" of the app's texts, else its
		/// [Description], else its name.
		/// </summary>
		public static string GetText(T value)
		{
			var text = GetResourceText(value, "Text");
			if (text != null)
				return text;
			var member = typeof(T).GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
			var description = member?.GetCustomAttribute<DescriptionAttribute>();
			return description?.Description ?? value.ToString();
		}

		private static string GetResourceText(T value, string kind)
		{
			try
			{
				return DorneDex.App.Context.Resources.Resource.ResourceManager.GetString(
					string.Format("Enum_{0}_{1}_{2}", typeof(T).Name, value, kind),
					DorneDex.App.Context.Resources.Resource.Culture);
			}
			catch (System.Resources.MissingManifestResourceException)
			{
				return null;
			}
		}

		public static implicit operator EnumModel<T>(T value)
		{
			return new EnumModel<T>(value);
		}

		public static bool operator ==(EnumModel<T> left, EnumModel<T> right)
		{
			if (ReferenceEquals(left, right))
				return true;
			if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
				return false;
			return left.Equals(right);
		}

		public static bool operator !=(EnumModel<T> left, EnumModel<T> right)
		{
			return !(left == right);
		}

		public bool Equals(EnumModel<T> other)
		{
			return !ReferenceEquals(other, null) && EqualityComparer<T>.Default.Equals(Value, other.Value);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EnumModel<T>);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
