// Stand-in for the maker's Lua compiler library (not to be had): checks Lua syntax and compiles
// scripts, handing on to the MoonSharp interpreter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using MoonSharp.Interpreter;

namespace Lua
{
	/// <summary>A line of a script and what is wrong there.</summary>
	public class LineInfo
	{
		public LineInfo(int lineNumber, string text) { LineNumber = lineNumber; Text = text; }
		public int LineNumber { get; }
		public string Text { get; }
	}

	public static class LuaCompiler
	{
		/// <summary>True when the script parses; otherwise false, with the syntax error added to <paramref name="errors"/>.</summary>
		public static bool Validate(string script, List<LineInfo> errors)
		{
			try
			{
				new Script(CoreModules.None).LoadString(script);
				return true;
			}
			catch (SyntaxErrorException e)
			{
				errors.Add(ToLineInfo(e));
				return false;
			}
		}

		/// <summary>
		/// Compiles the script to a bytecode file (MoonSharp's dump format). Throws on a syntax
		/// error. <paramref name="stripDebug"/> and <paramref name="swapBytes"/> are the target's
		/// wishes; the dump format keeps its own debug lines and byte order.
		/// </summary>
		public static void Compile(string fileName, string script, bool stripDebug, bool swapBytes)
		{
			Script lua = new Script(CoreModules.None);
			DynValue chunk;
			try
			{
				chunk = lua.LoadString(script);
			}
			catch (SyntaxErrorException e)
			{
				LineInfo info = ToLineInfo(e);
				throw new Exception("Lua error in line " + info.LineNumber + ": " + info.Text, e);
			}
			using (FileStream stream = File.Create(fileName))
				lua.Dump(chunk, stream);
		}

		static LineInfo ToLineInfo(SyntaxErrorException e)
		{
			string message = e.DecoratedMessage ?? e.Message;
			Match match = Regex.Match(message, @"\((\d+),\d+");
			int line = match.Success ? int.Parse(match.Groups[1].Value) : 0;
			return new LineInfo(line, e.Message);
		}
	}
}
