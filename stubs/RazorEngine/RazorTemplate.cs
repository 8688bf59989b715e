// Stand-in for RazorEngine (not served by NuGet): a small Razor reader and renderer written for the
// templates the service compiles: the "@model" line, "@Name.Member" output (HTML-encoded, as Razor
// does), "@if (...) { } else { }", "foreach (var x in ...) { }", "<text>...</text>" in code
// blocks and markup and a line of markup in a code block. Expressions are member chains
// (properties, fields, methods and LINQ's Enumerable methods), literals, "!", comparisons, "&&",
// "||" and "?:", read through reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace RazorEngine.Templating
{
	public sealed class RazorTemplate
	{
		private abstract class Node { }
		private sealed class TextNode : Node { public string Text; }
		private sealed class ExprNode : Node { public string Expr; }
		private sealed class IfNode : Node { public string Condition; public List<Node> Then, Else; }
		private sealed class ForeachNode : Node { public string Variable, Source; public List<Node> Body; }

		private readonly string _s;
		private int _pos;
		private List<Node> _nodes;

		private RazorTemplate(string source)
		{
			_s = source ?? string.Empty;
		}

		public static RazorTemplate Parse(string source)
		{
			var t = new RazorTemplate(source);
			t._nodes = t.ParseMarkup(false);
			return t;
		}

		public string Render(object model)
		{
			var sb = new StringBuilder();
			// Only Model is in scope; there is no ViewBag, which RazorEngine templates can read.
			Render(_nodes, new Dictionary<string, object> { { "Model", model } }, sb);
			return sb.ToString();
		}

		// ---- reading ----

		private bool At(string token) => string.CompareOrdinal(_s, _pos, token, 0, token.Length) == 0;

		private bool AtKeyword(string word) => At(word) && (_pos + word.Length >= _s.Length || !IsIdent(_s[_pos + word.Length]));

		private static bool IsIdent(char c) => char.IsLetterOrDigit(c) || c == '_';

		private void SkipWhite()
		{
			while (_pos < _s.Length && char.IsWhiteSpace(_s[_pos])) _pos++;
		}

		private Exception Error(string what) => new TemplateParsingException(what + " at position " + _pos + ".");

		private List<Node> ParseMarkup(bool inText, bool line = false)
		{
			var nodes = new List<Node>();
			var text = new StringBuilder();
			Action flush = () => { if (text.Length > 0) { nodes.Add(new TextNode { Text = text.ToString() }); text.Clear(); } };
			while (_pos < _s.Length && !(line && _s[_pos] == '\n'))
			{
				if (inText && At("</text>"))
				{
					_pos += 7;
					flush();
					return nodes;
				}
				if (At("<text>")) { flush(); _pos += 6; nodes.AddRange(ParseMarkup(true)); continue; }
				char c = _s[_pos];
				if (c != '@')
				{
					text.Append(c);
					_pos++;
					continue;
				}
				char next = _pos + 1 < _s.Length ? _s[_pos + 1] : '\0';
				if (next == '@')
				{
					text.Append('@');
					_pos += 2;
				}
				else if (_pos > 0 && IsIdent(_s[_pos - 1]))
				{
					text.Append('@'); // an e-mail address, not code
					_pos++;
				}
				else if (string.CompareOrdinal(_s, _pos, "@model ", 0, 7) == 0)
				{
					while (_pos < _s.Length && _s[_pos] != '\n') _pos++;
					_pos++;
				}
				else if (char.IsLetter(next) || next == '_' || next == '(')
				{
					flush();
					_pos++;
					if (AtKeyword("if")) { nodes.Add(ParseIf()); SkipRestOfLine(); }
					else if (AtKeyword("foreach")) { nodes.Add(ParseForeach()); SkipRestOfLine(); }
					else if (next == '(') nodes.Add(new ExprNode { Expr = ReadParens() });
					else nodes.Add(new ExprNode { Expr = ReadImplicitExpression() });
				}
				else
				{
					text.Append('@');
					_pos++;
				}
			}
			if (inText) throw Error("<text> is not closed");
			flush();
			return nodes;
		}

		/// <summary>After a code block that ends its line, the line break is not output (as in Razor).</summary>
		private void SkipRestOfLine()
		{
			int p = _pos;
			while (p < _s.Length && (_s[p] == ' ' || _s[p] == '\t' || _s[p] == '\r')) p++;
			if (p < _s.Length && _s[p] == '\n') _pos = p + 1;
			else if (p >= _s.Length) _pos = p;
		}

		private string ReadImplicitExpression()
		{
			int start = _pos;
			while (true)
			{
				while (_pos < _s.Length && IsIdent(_s[_pos])) _pos++;
				if (_pos < _s.Length && _s[_pos] == '(') ReadParens();
				if (_pos + 1 < _s.Length && _s[_pos] == '.' && (char.IsLetter(_s[_pos + 1]) || _s[_pos + 1] == '_')) { _pos++; continue; }
				break;
			}
			return _s.Substring(start, _pos - start);
		}

		/// <summary>Reads "( ... )" with nested parentheses and strings; returns what is inside.</summary>
		private string ReadParens()
		{
			if (_pos >= _s.Length || _s[_pos] != '(') throw Error("'(' expected");
			int depth = 0, start = _pos + 1;
			bool inString = false;
			for (; _pos < _s.Length; _pos++)
			{
				char c = _s[_pos];
				if (inString) { if (c == '\\') _pos++; else if (c == '"') inString = false; continue; }
				if (c == '"') inString = true;
				else if (c == '(') depth++;
				else if (c == ')' && --depth == 0) { _pos++; return _s.Substring(start, _pos - 1 - start); }
			}
			throw Error("')' expected");
		}

		private IfNode ParseIf()
		{
			_pos += 2;
			SkipWhite();
			var node = new IfNode { Condition = ReadParens(), Then = ParseCodeBlock() };
			int save = _pos;
			SkipWhite();
			if (AtKeyword("else"))
			{
				_pos += 4;
				SkipWhite();
				node.Else = AtKeyword("if") ? new List<Node> { ParseIf() } : ParseCodeBlock();
			}
			else
			{
				_pos = save;
			}
			return node;
		}

		private ForeachNode ParseForeach()
		{
			_pos += 7;
			SkipWhite();
			var head = ReadParens();
			var m = Regex.Match(head, @"^\s*[\w.<>]+\s+(\w+)\s+in\s+(.+?)\s*$", RegexOptions.Singleline);
			if (!m.Success) throw Error("foreach (var x in ...) expected");
			return new ForeachNode { Variable = m.Groups[1].Value, Source = m.Groups[2].Value, Body = ParseCodeBlock() };
		}

		private List<Node> ParseCodeBlock()
		{
			SkipWhite();
			if (_pos >= _s.Length || _s[_pos] != '{') throw Error("'{' expected");
			_pos++;
			var nodes = new List<Node>();
			while (true)
			{
				SkipWhite();
				if (_pos >= _s.Length) throw Error("'}' expected");
				if (_s[_pos] == '}') { _pos++; return nodes; }
				if (At("<text>")) { _pos += 6; nodes.AddRange(ParseMarkup(true)); }
				else if (AtKeyword("if")) nodes.Add(ParseIf());
				else if (AtKeyword("foreach")) nodes.Add(ParseForeach());
				else if (At("@if") || At("@foreach")) _pos++;
				else if (_s[_pos] == '<' || _s[_pos] == '@') nodes.AddRange(ParseMarkup(false, true)); // a line of markup
				else throw Error("Only markup, if and foreach are read inside a code block");
			}
		}

		// ---- rendering ----

		private static void Render(List<Node> nodes, Dictionary<string, object> scope, StringBuilder sb)
		{
			foreach (var node in nodes)
			{
				if (node is TextNode text) sb.Append(text.Text);
				else if (node is ExprNode expr) sb.Append(WebUtility.HtmlEncode(Format(Eval(expr.Expr, scope))));
				else if (node is IfNode ifNode)
				{
					if (IsTrue(Eval(ifNode.Condition, scope))) Render(ifNode.Then, scope, sb);
					else if (ifNode.Else != null) Render(ifNode.Else, scope, sb);
				}
				else if (node is ForeachNode loop)
				{
					var items = Eval(loop.Source, scope) as IEnumerable;
					// A null or non-enumerable source renders nothing here, where a C# foreach
					// over null throws NullReferenceException.
					if (items == null) continue;
					var inner = new Dictionary<string, object>(scope);
					foreach (var item in items)
					{
						inner[loop.Variable] = item;
						Render(loop.Body, inner, sb);
					}
				}
			}
		}

		private static string Format(object value)
		{
			if (value == null) return string.Empty;
			var formattable = value as IFormattable;
			return formattable != null ? formattable.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
		}

		/// <summary>
		/// Any value other than a bool true counts as false; compiled Razor accepts only bool
		/// conditions.
		/// </summary>
		private static bool IsTrue(object value) => value is bool b && b;

		/// <summary>Splits at an operator that stands outside parentheses and strings; the rightmost match wins.</summary>
		private static int FindOperator(string expr, string op)
		{
			int depth = 0;
			bool inString = false;
			for (int i = expr.Length - op.Length; i >= 0; i--)
			{
				char c = expr[i];
				if (c == '"') inString = !inString;
				if (inString) continue;
				if (c == ')') depth++;
				else if (c == '(') depth--;
				else if (depth == 0 && string.CompareOrdinal(expr, i, op, 0, op.Length) == 0)
				{
					if (op.Length == 1 && (op == ">" || op == "<") && ((i + 1 < expr.Length && expr[i + 1] == '=') || (i > 0 && "<>=!".IndexOf(expr[i - 1]) >= 0)))
						continue;
					return i;
				}
			}
			return -1;
		}

		internal static object Eval(string expr, IDictionary<string, object> scope)
		{
			expr = expr.Trim();
			int q = FindOperator(expr, "?"), colon = q < 0 ? -1 : q + FindOperator(expr.Substring(q), ":");
			if (q >= 0 && colon > q) return IsTrue(Eval(expr.Substring(0, q), scope)) ? Eval(expr.Substring(q + 1, colon - q - 1), scope) : Eval(expr.Substring(colon + 1), scope);
			foreach (var op in new[] { "||", "&&" })
			{
				int i = FindOperator(expr, op);
				if (i >= 0)
				{
					bool left = IsTrue(Eval(expr.Substring(0, i), scope));
					if (op == "||" ? left : !left) return left;
					return IsTrue(Eval(expr.Substring(i + 2), scope));
				}
			}
			foreach (var op in new[] { "==", "!=", ">=", "<=", ">", "<" })
			{
				int i = FindOperator(expr, op);
				if (i >= 0)
					return Compare(Eval(expr.Substring(0, i), scope), op, Eval(expr.Substring(i + op.Length), scope));
			}
			if (expr.StartsWith("!")) return !IsTrue(Eval(expr.Substring(1), scope));
			if (expr.StartsWith("(") && expr.EndsWith(")")) return Eval(expr.Substring(1, expr.Length - 2), scope);
			if (expr == "true") return true;
			if (expr == "false") return false;
			if (expr == "null") return null;
			if (expr.Length > 1 && expr[0] == '"' && expr[expr.Length - 1] == '"') return Regex.Unescape(expr.Substring(1, expr.Length - 2));
			int number;
			// Only int literals are read; 1.5 or 10L fall through to EvalChain and fail, unlike
			// C#.
			if (int.TryParse(expr, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) return number;
			return EvalChain(expr, scope);
		}

		private static object Compare(object left, string op, object right)
		{
			if (op == "==" || op == "!=")
			{
				// An enum equals a string holding its name here; C# would not compile that
				// comparison.
				bool equal = IsNumber(left) && IsNumber(right) ? Convert.ToDecimal(left) == Convert.ToDecimal(right)
					: left is Enum && right is string ? left.ToString() == (string)right
					: Equals(left, right);
				return op == "==" ? equal : !equal;
			}
			int c = IsNumber(left) && IsNumber(right) ? Convert.ToDecimal(left).CompareTo(Convert.ToDecimal(right))
				: Comparer.Default.Compare(left, right);
			return op == ">" ? c > 0 : op == "<" ? c < 0 : op == ">=" ? c >= 0 : c <= 0;
		}

		private static bool IsNumber(object v) => v is int || v is long || v is short || v is byte || v is decimal || v is double || v is float || v is uint || v is ulong;

		private static object EvalChain(string expr, IDictionary<string, object> scope)
		{
			var parts = SplitChain(expr);
			object value;
			if (!scope.TryGetValue(parts[0].Item1, out value))
				throw new TemplateParsingException("The name \"" + parts[0].Item1 + "\" is not known in the template.");
			for (int i = 1; i < parts.Count; i++)
			{
				// A null anywhere in the chain yields null, where C# would throw
				// NullReferenceException.
				if (value == null) return null;
				string name = parts[i].Item1;
				string args = parts[i].Item2;
				value = args == null ? GetMember(value, name) : CallMethod(value, name, SplitArgs(args).Select(a => Eval(a, scope)).ToArray());
			}
			return value;
		}

		/// <summary>"a.b(1).c" into (a, null), (b, "1"), (c, null).</summary>
		private static List<Tuple<string, string>> SplitChain(string expr)
		{
			var parts = new List<Tuple<string, string>>();
			int p = 0;
			while (p < expr.Length)
			{
				int start = p;
				while (p < expr.Length && IsIdent(expr[p])) p++;
				if (p == start) throw new TemplateParsingException("Cannot read the expression \"" + expr + "\".");
				string name = expr.Substring(start, p - start);
				string args = null;
				if (p < expr.Length && expr[p] == '(')
				{
					var reader = new RazorTemplate(expr) { _pos = p };
					args = reader.ReadParens();
					p = reader._pos;
				}
				parts.Add(Tuple.Create(name, args));
				if (p < expr.Length)
				{
					if (expr[p] != '.') throw new TemplateParsingException("Cannot read the expression \"" + expr + "\".");
					p++;
				}
			}
			return parts;
		}

		private static List<string> SplitArgs(string args)
		{
			var list = new List<string>();
			if (string.IsNullOrWhiteSpace(args)) return list;
			int depth = 0, start = 0;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == '(') depth++;
				else if (args[i] == ')') depth--;
				else if (args[i] == ',' && depth == 0) { list.Add(args.Substring(start, i - start)); start = i + 1; }
			}
			list.Add(args.Substring(start));
			return list;
		}

		private static object GetMember(object target, string name)
		{
			var type = target.GetType();
			var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
			if (property != null) return property.GetValue(target, null);
			var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
			if (field != null) return field.GetValue(target);
			if (target is IEnumerable && name == "Count") return ((IEnumerable)target).Cast<object>().Count();
			throw new TemplateParsingException("\"" + type.Name + "\" has no member \"" + name + "\".");
		}

		private static object CallMethod(object target, string name, object[] args)
		{
			var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length && !m.IsGenericMethodDefinition);
			if (method != null) return method.Invoke(target, args);
			var elementType = target.GetType().GetInterfaces().Concat(new[] { target.GetType() })
				.Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				.Select(t => t.GetGenericArguments()[0]).FirstOrDefault();
			if (elementType != null)
			{
				foreach (var candidate in typeof(Enumerable).GetMethods(BindingFlags.Public | BindingFlags.Static)
					.Where(m => m.Name == name && m.GetParameters().Length == args.Length + 1 && m.GetGenericArguments().Length == 1))
				{
					var generic = candidate.MakeGenericMethod(elementType);
					var parameters = generic.GetParameters();
					bool fits = true;
					for (int i = 0; i < args.Length && fits; i++)
						fits = args[i] == null ? !parameters[i + 1].ParameterType.IsValueType : parameters[i + 1].ParameterType.IsInstanceOfType(args[i]);
					if (fits) return generic.Invoke(null, new[] { target }.Concat(args).ToArray());
				}
			}
			throw new TemplateParsingException("\"" + target.GetType().Name + "\" has no method \"" + name + "\" taking " + args.Length + " argument(s).");
		}
	}
}
