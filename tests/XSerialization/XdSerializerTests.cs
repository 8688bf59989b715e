using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Xunit;

namespace Tests.XSerialization
{
	public class XdSerializerTests
	{
		public interface IShape { }

		public class Square : IShape
		{
			[XmlAttribute("Side")]
			public int Side { get; set; }
		}

		public class Circle : IShape
		{
			[XmlAttribute("Radius")]
			public double Radius { get; set; }
		}

		public static class Defaults
		{
			public const int Timeout = 30;
		}

		public class Drawing
		{
			/// <summary>
			/// Shapes has only a getter, so reading must fill this same collection rather than
			/// assign a new one.
			/// </summary>
			private readonly ObservableCollection<IShape> _shapes = new ObservableCollection<IShape>();

			[XmlAttribute("Name")]
			public string Name { get; set; }

			[XmlAttribute("Password")]
			[XmlEncryption("Password")]
			public string Password { get; set; }

			/// <summary>
			/// The default comes from the constant named Timeout on Defaults, which is 30.
			/// </summary>
			[XmlAttribute("Timeout")]
			[XmlDefaultValue("Timeout", SourceType = typeof(Defaults))]
			public int Timeout { get; set; }

			[XmlAttribute("Shown")]
			[XmlDefaultValue(true)]
			public bool Shown { get; set; }

			[XmlElement("Frame")]
			[XmlDataType(typeof(Square))]
			public IShape Frame { get; set; }

			[XmlArray("Shapes")]
			[XmlArrayItem("Shape")]
			public ObservableCollection<IShape> Shapes
			{
				get { return _shapes; }
			}

			[XmlArray("Tags")]
			public string[] Tags { get; set; }

			/// <summary>
			/// This property has no Xml mark, so it is not written, and it reads back as null.
			/// </summary>
			public string NotKept { get; set; }
		}

		public abstract class Named
		{
			/// <summary>
			/// Run's override carries no mark of its own, yet Name must still be written because of
			/// this one.
			/// </summary>
			[XmlAttribute("Name")]
			public abstract string Name { get; set; }
		}

		public class Run : Named
		{
			public override string Name { get; set; }

			[XmlAttribute("Kind")]
			public char Kind { get; set; }
		}

		/// <summary>
		/// Reversing is easy to undo and easy to spot in the XML. For example, "secret" is written
		/// as "protected:terces".
		/// </summary>
		private sealed class ReversingProtector : IPropertyProtector
		{
			public string Protect(string value) => new string(value.Reverse().ToArray());

			public string Unprotect(string protectedValue) => new string(protectedValue.Reverse().ToArray());
		}

		private static XdSerializer CreateSerializer(bool encrypt)
		{
			var serializer = new XdSerializer(encrypt);
			// This replaces the default protector for every protected property of this serializer.
			serializer.CreatePropertyProtectors += (s, e) => e.Protector = new ReversingProtector();
			return serializer;
		}

		private static string Write<T>(XdSerializer serializer, T value)
		{
			using (var sw = new StringWriter())
			{
				// The writer must be disposed first so its output is flushed before the string is
				// taken.
				using (var writer = XmlWriter.Create(sw))
					serializer.WriteXml(writer, value, null);
				return sw.ToString();
			}
		}

		/// <summary>
		/// The existing object is passed by ref: ReadXml may fill it in place, or leave it null
		/// when the XML holds null.
		/// </summary>
		private static T Read<T>(XdSerializer serializer, string xml, T existing = default(T))
		{
			using (var reader = XmlReader.Create(new StringReader(xml)))
			{
				serializer.ReadXml(reader, ref existing);
				return existing;
			}
		}

		[Fact]
		public void MarkedProperties_RoundTrip_WithTheClassesOfInterfaceItems()
		{
			var drawing = new Drawing { Name = "d", Timeout = 5, Frame = new Square { Side = 2 }, Tags = new[] { "a", "b" }, NotKept = "x" };
			drawing.Shapes.Add(new Square { Side = 3 });
			drawing.Shapes.Add(new Circle { Radius = 1.5 });
			var serializer = CreateSerializer(true);

			var xml = Write(serializer, drawing);
			var read = Read<Drawing>(serializer, xml);

			Assert.Equal("d", read.Name);
			Assert.Equal(5, read.Timeout);
			Assert.Equal(2, Assert.IsType<Square>(read.Frame).Side);
			Assert.Equal(3, Assert.IsType<Square>(read.Shapes[0]).Side);
			Assert.Equal(1.5, Assert.IsType<Circle>(read.Shapes[1]).Radius);
			Assert.Equal(new[] { "a", "b" }, read.Tags);
			Assert.Null(read.NotKept);
		}

		[Theory]
		[InlineData(true, "Password=\"protected:terces\"")]
		[InlineData(false, "Password=\"secret\"")]
		public void ProtectedValues_AreWrittenProtectedOnlyWhenAsked_AndAlwaysReadBack(bool encrypt, string expectedInXml)
		{
			var xml = Write(CreateSerializer(encrypt), new Drawing { Password = "secret" });

			Assert.Contains(expectedInXml, xml);
			// The encrypt flag only affects writing. The "protected:" prefix lets either setting
			// read both forms back.
			Assert.Equal("secret", Read<Drawing>(CreateSerializer(!encrypt), xml).Password);
		}

		[Fact]
		public void ProtectedValues_UseTheComputersDataProtectionByDefault()
		{
			var serializer = new XdSerializer(true);

			var xml = Write(serializer, new Drawing { Password = "secret" });

			Assert.DoesNotContain("secret", xml);
			Assert.Equal("secret", Read<Drawing>(new XdSerializer(true), xml).Password);
		}

		[Fact]
		public void MissingValues_TakeTheirDefaults_AndAnExistingObjectIsFilledInPlace()
		{
			var existing = new Drawing { Shown = false };
			existing.Shapes.Add(new Circle());

			// Timeout and Shown are missing, so their defaults overwrite the existing values. The
			// empty Shapes element clears the collection.
			var read = Read(CreateSerializer(true), "<Drawing Name=\"n\"><Shapes /></Drawing>", existing);

			Assert.Same(existing, read);
			Assert.Equal(Defaults.Timeout, read.Timeout);
			Assert.True(read.Shown);
			Assert.Empty(read.Shapes);
		}

		[Fact]
		public void ItemTypes_CanBeAnsweredByTheCaller()
		{
			var serializer = CreateSerializer(true);
			serializer.GetArrayItemType += (s, e) =>
			{
				// "dst:Circle" is not a class name the serializer can resolve, so the handler has
				// to name the type.
				if (e.Reader.GetAttribute("Type", XdSerializer.XmlNamespace) == "dst:Circle")
					e.Result = typeof(Circle);
			};

			var read = Read<Drawing>(serializer,
				"<Drawing xmlns:t=\"http://www.tortevik.net/2012/XMLSchema\"><Shapes><Shape t:Type=\"dst:Circle\" Radius=\"2\" /></Shapes></Drawing>");

			Assert.Equal(2.0, Assert.IsType<Circle>(read.Shapes.Single()).Radius);
		}

		[Theory]
		[InlineData('F')]
		[InlineData('\0')]
		public void OverridesKeepTheBasesMarks_AndCharsRoundTrip(char kind)
		{
			var serializer = CreateSerializer(true);

			var read = Read<Run>(serializer, Write(serializer, new Run { Name = "r", Kind = kind }));

			Assert.Equal("r", read.Name);
			Assert.Equal(kind, read.Kind);
		}

		[Fact]
		public void NullAndUnknownClasses()
		{
			var serializer = CreateSerializer(true);

			Assert.Null(Read<Drawing>(serializer, Write<Drawing>(serializer, null)));
			// A Type attribute naming an unknown class must fail the read rather than leave Frame
			// null.
			Assert.Throws<XmlException>(() => Read<Drawing>(serializer,
				"<Drawing xmlns:t=\"http://www.tortevik.net/2012/XMLSchema\"><Frame t:Type=\"No.Such.Class\" /></Drawing>"));
		}
	}
}
