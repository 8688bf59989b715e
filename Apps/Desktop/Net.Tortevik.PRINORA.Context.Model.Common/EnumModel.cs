using System;
using System.Collections.Generic;
using System.Linq;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>
	/// One value of an enum as the windows show it (in lists and combo boxes): the value and its
	/// name. There is one instance per value (<see cref="GetInstanse"/>), so instances compare
	/// by reference as by value.
	/// </summary>
	public sealed class EnumModel<T> where T : struct
	{
		private static readonly Dictionary<T, EnumModel<T>> Instances = new Dictionary<T, EnumModel<T>>();

		private EnumModel(T value)
		{
			Value = value;
		}

		public T Value { get; }

		public string Name => Enum.GetName(typeof(T), Value) ?? Value.ToString();

		public static EnumModel<T> GetInstanse(T value)
		{
			lock (Instances)
			{
				if (!Instances.TryGetValue(value, out var model))
				{
					Instances[value] = model = new EnumModel<T>(value);
				}
				return model;
			}
		}

		/// <summary>Every named value, in the enum's order.</summary>
		public static IList<EnumModel<T>> GetAll()
		{
			return Enum.GetValues(typeof(T)).Cast<T>().Distinct().Select(GetInstanse).ToList();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
