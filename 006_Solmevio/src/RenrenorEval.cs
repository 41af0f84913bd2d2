/*
 * Evaluates an expression string to a value by recursive descent, computing each result as it
 * parses rather than building a tree. Eval makes a Parser over the text, and ParseAll walks the
 * operator levels from || down to ParsePostfix. Names resolve through FindType into an Operand
 * that holds a type, then ReadMember and Index follow the chain by reflection, with Invoke picking
 * among overloads through TryConvertArguments. Type lookups, failed ones included, go into one
 * cache shared by all calls behind a lock. Any failure becomes an EvalException, or a logged null
 * under EMPTY_NULL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Evaluates the small expressions the server data carries (action map attributes and events,
/// player segment validators, the debug "eval" command) against the running game.
///
/// An expression is made of:
///   literals: 12, 1.5, "text" or 'text', true, false, null;
///   names: a type (global or under UnityEngine/System, or a full dotted name, generic ones as
///   SingletonClass&lt;Player&gt;) followed by its static fields, properties, methods and nested
///   types, then the instance members of each result: Player.GetInstance().GetData().GetLevel();
///   enum values: RESOURCE_TYPE.Thorium;
///   indexers on arrays, lists and dictionaries: a[0], d["key"];
///   operators, by priority: ! and unary -, * / %, + -, &lt; &gt; &lt;= &gt;=, == !=, &amp;&amp;, ||, and parentheses.
/// Numbers keep the integer type while both sides are integers; + joins strings; == compares
/// numbers by value and an enum with a string by the enum's name.
/// </summary>
public static class RenrenorEval
{
	/// <summary>
	/// NONE: an empty command or an error throws (RenrenorEval.EvalException).
	/// EMPTY_NULL: an empty command, an error or an empty text result evaluate to null; the error is
	/// logged.
	/// </summary>
	[Flags]
	public enum EVAL_OPTIONS
	{
		NONE = 0,
		EMPTY_NULL = 1 << 0
	}

	/// <summary>
	/// An expression that could not be read or run; the message says where.
	/// </summary>
	public class EvalException : Exception
	{
		public EvalException(string sMessage) : base(sMessage) { }
		public EvalException(string sMessage, Exception pInner) : base(sMessage, pInner) { }
	}

	#region Members

	/// <summary>
	/// Prefixes tried in order for a name, so "DateTime" resolves as System.DateTime once
	/// "DateTime" and "UnityEngine.DateTime" are not found, and a global type wins over a
	/// same-named one under UnityEngine or System.
	/// </summary>
	private static readonly string[] DEFAULT_NAMESPACES = new string[] { "", "UnityEngine.", "System." };
	/// <summary>
	/// Keeps every name asked of FindType, null results included, so a failed name is not searched
	/// again through every loaded assembly.
	/// </summary>
	private static readonly Dictionary<string, Type> m_dTypeCache = new Dictionary<string, Type>();

	#endregion

	#region Public

	public static object Eval(string sCommand)
	{
		return Eval(sCommand, EVAL_OPTIONS.NONE);
	}

	public static object Eval(string sCommand, EVAL_OPTIONS eOptions)
	{
		bool bEmptyNull = (eOptions & EVAL_OPTIONS.EMPTY_NULL) != 0;

		if (string.IsNullOrEmpty(sCommand) || sCommand.Trim().Length == 0)
		{
			if (bEmptyNull)
			{
				return null;
			}
			throw new EvalException("Empty expression");
		}

		try
		{
			Parser pParser = new Parser(sCommand);
			object oResult = pParser.ParseAll();

			// Under EMPTY_NULL an empty text result, such as from '' or a method returning "",
			// reads as null just like an empty command.
			if (bEmptyNull && oResult is string && ((string)oResult).Length == 0)
			{
				return null;
			}
			return oResult;
		}
		catch (Exception e)
		{
			// Methods called through reflection come back wrapped, so this unwrapping makes the
			// logged or thrown message the invoked method's own.
			if (e is TargetInvocationException && e.InnerException != null)
			{
				e = e.InnerException;
			}
			if (bEmptyNull)
			{
				Debug.LogError("RenrenorEval [" + sCommand + "]: " + e.Message);
				return null;
			}
			// An EvalException already names the position and text, so it is rethrown as it is.
			// Any other exception, such as an overflow from long.Parse on a huge literal, is
			// wrapped with its message.
			if (e is EvalException)
			{
				throw e;
			}
			throw new EvalException(e.Message, e);
		}
	}

	#endregion

	#region Types

	/// <summary>
	/// The type of that (dotted, possibly generic) name, or null.
	/// </summary>
	private static Type FindType(string sName)
	{
		Type pType;
		lock (m_dTypeCache)
		{
			if (m_dTypeCache.TryGetValue(sName, out pType))
			{
				return pType;
			}
		}

		// For each prefix, the lookup tries this class's assembly, then Type.GetType, then every
		// loaded assembly, and stops at the first hit. Reflection names such as "SingletonClass`1"
		// or "Outer+Inner" pass through unchanged, which is how generic and nested lookups reach
		// here.
		for (int i = 0; i < DEFAULT_NAMESPACES.Length && pType == null; ++i)
		{
			string sFull = DEFAULT_NAMESPACES[i] + sName;
			pType = typeof(RenrenorEval).Assembly.GetType(sFull, false);
			if (pType == null)
			{
				pType = Type.GetType(sFull, false);
			}
			if (pType == null)
			{
				Assembly[] vAssemblies = AppDomain.CurrentDomain.GetAssemblies();
				for (int a = 0; a < vAssemblies.Length && pType == null; ++a)
				{
					pType = vAssemblies[a].GetType(sFull, false);
				}
			}
		}

		lock (m_dTypeCache)
		{
			m_dTypeCache[sName] = pType;
		}
		return pType;
	}

	#endregion

	#region Parser

	/// <summary>
	/// A value in the middle of a member chain: an object, or a type whose static members come next.
	/// </summary>
	private struct Operand
	{
		/// <summary>
		/// A non-null m_pStaticType marks a type, whose static members come next, and m_oValue is
		/// then unused. Otherwise m_oValue is the value, and it may be null.
		/// </summary>
		public object m_oValue;
		public Type m_pStaticType;

		public static Operand OfValue(object oValue)
		{
			Operand pOperand = new Operand();
			pOperand.m_oValue = oValue;
			return pOperand;
		}

		public static Operand OfType(Type pType)
		{
			Operand pOperand = new Operand();
			pOperand.m_pStaticType = pType;
			return pOperand;
		}
	}

	private class Parser
	{
		private readonly string m_sText;
		/// <summary>
		/// Index of the next unread character. Peek and Accept skip whitespace first, so the index
		/// may move past spaces even when no token matched.
		/// </summary>
		private int m_iPos;

		public Parser(string sText)
		{
			m_sText = sText;
			m_iPos = 0;
		}

		public object ParseAll()
		{
			object oValue = ParseOr();
			SkipSpaces();
			// Text left over after a whole expression is an error, so "1 2" fails at the 2 instead
			// of returning 1.
			if (m_iPos < m_sText.Length)
			{
				throw Error("Unexpected '" + m_sText[m_iPos] + "'");
			}
			return oValue;
		}

		#region Reading

		private EvalException Error(string sMessage)
		{
			return new EvalException(sMessage + " at " + m_iPos + " in \"" + m_sText + "\"");
		}

		private void SkipSpaces()
		{
			while (m_iPos < m_sText.Length && char.IsWhiteSpace(m_sText[m_iPos]))
			{
				m_iPos++;
			}
		}

		private bool Peek(string sToken)
		{
			SkipSpaces();
			return string.CompareOrdinal(m_sText, m_iPos, sToken, 0, sToken.Length) == 0;
		}

		private bool Accept(string sToken)
		{
			if (Peek(sToken))
			{
				m_iPos += sToken.Length;
				return true;
			}
			return false;
		}

		private void Expect(string sToken)
		{
			if (!Accept(sToken))
			{
				throw Error("'" + sToken + "' expected");
			}
		}

		private bool PeekIdentifier()
		{
			SkipSpaces();
			return m_iPos < m_sText.Length && (char.IsLetter(m_sText[m_iPos]) || m_sText[m_iPos] == '_');
		}

		private string ReadIdentifier()
		{
			if (!PeekIdentifier())
			{
				throw Error("Name expected");
			}
			int iStart = m_iPos;
			while (m_iPos < m_sText.Length && (char.IsLetterOrDigit(m_sText[m_iPos]) || m_sText[m_iPos] == '_'))
			{
				m_iPos++;
			}
			return m_sText.Substring(iStart, m_iPos - iStart);
		}

		#endregion

		#region Operators

		/// <summary>
		/// Both sides are evaluated before ToBool combines them, so a method call on the right of
		/// || or &amp;&amp; still runs when the left already decides. The result is always a bool.
		/// </summary>
		private object ParseOr()
		{
			object oLeft = ParseAnd();
			while (Accept("||"))
			{
				object oRight = ParseAnd();
				oLeft = ToBool(oLeft) || ToBool(oRight);
			}
			return oLeft;
		}

		private object ParseAnd()
		{
			object oLeft = ParseEquality();
			while (Accept("&&"))
			{
				object oRight = ParseEquality();
				oLeft = ToBool(oLeft) && ToBool(oRight);
			}
			return oLeft;
		}

		private object ParseEquality()
		{
			object oLeft = ParseRelational();
			while (true)
			{
				if (Accept("=="))
				{
					oLeft = AreEqual(oLeft, ParseRelational());
				}
				else if (Accept("!="))
				{
					oLeft = !AreEqual(oLeft, ParseRelational());
				}
				else
				{
					return oLeft;
				}
			}
		}

		private object ParseRelational()
		{
			object oLeft = ParseAdditive();
			while (true)
			{
				string sOp;
				// The two-character operators are tried first, or "<=" would be read as "<"
				// followed by a stray "=". Comparisons chain left to right, so "1 < 2 < 3"
				// compares true with 3, which Compare rejects.
				if (Accept("<=")) sOp = "<=";
				else if (Accept(">=")) sOp = ">=";
				else if (Accept("<")) sOp = "<";
				else if (Accept(">")) sOp = ">";
				else return oLeft;

				int iCompare = Compare(oLeft, ParseAdditive());
				switch (sOp)
				{
				case "<=": oLeft = iCompare <= 0; break;
				case ">=": oLeft = iCompare >= 0; break;
				case "<": oLeft = iCompare < 0; break;
				default: oLeft = iCompare > 0; break;
				}
			}
		}

		private object ParseAdditive()
		{
			object oLeft = ParseMultiplicative();
			while (true)
			{
				if (Accept("+"))
				{
					object oRight = ParseMultiplicative();
					// A string on either side turns + into a join in invariant culture: "L" + 1.5
					// gives "L1.5", and null + "x" gives "x".
					if (oLeft is string || oRight is string)
					{
						oLeft = Convert.ToString(oLeft, CultureInfo.InvariantCulture) + Convert.ToString(oRight, CultureInfo.InvariantCulture);
					}
					else
					{
						oLeft = Arithmetic('+', oLeft, oRight);
					}
				}
				else if (Accept("-"))
				{
					oLeft = Arithmetic('-', oLeft, ParseMultiplicative());
				}
				else
				{
					return oLeft;
				}
			}
		}

		private object ParseMultiplicative()
		{
			object oLeft = ParseUnary();
			while (true)
			{
				if (Accept("*")) oLeft = Arithmetic('*', oLeft, ParseUnary());
				else if (Accept("/")) oLeft = Arithmetic('/', oLeft, ParseUnary());
				else if (Accept("%")) oLeft = Arithmetic('%', oLeft, ParseUnary());
				else return oLeft;
			}
		}

		private object ParseUnary()
		{
			// A lone "!" negates through ToBool, so !"" and !0 are both true. The "!=" check keeps
			// an operator from being taken as a prefix.
			if (Peek("!") && !Peek("!="))
			{
				m_iPos++;
				return !ToBool(ParseUnary());
			}
			if (Accept("-"))
			{
				// Unary minus is 0 minus the operand, so it follows Arithmetic's typing. -5 stays
				// int and -1.5 is double, while -2147483648 is long because its literal 2147483648
				// is read as a long.
				return Arithmetic('-', 0, ParseUnary());
			}
			return ParsePostfix();
		}

		#endregion

		#region Operands

		/// <summary>
		/// Dots and brackets apply left to right on one Operand. Only the end of the chain must be
		/// a value, so a type can start a chain, as in Player.GetInstance(), but a bare type or an
		/// index on a type throws in Value.
		/// </summary>
		private object ParsePostfix()
		{
			Operand pOperand = ParsePrimary();

			while (true)
			{
				if (Accept("."))
				{
					string sName = ReadIdentifier();
					pOperand = ReadMember(pOperand, sName);
				}
				else if (Peek("["))
				{
					m_iPos++;
					object oIndex = ParseOr();
					Expect("]");
					pOperand = Operand.OfValue(Index(Value(pOperand), oIndex));
				}
				else
				{
					return Value(pOperand);
				}
			}
		}

		private object Value(Operand pOperand)
		{
			if (pOperand.m_pStaticType != null)
			{
				throw Error("Type " + pOperand.m_pStaticType.Name + " used as a value");
			}
			return pOperand.m_oValue;
		}

		private Operand ParsePrimary()
		{
			SkipSpaces();
			if (m_iPos >= m_sText.Length)
			{
				throw Error("Value expected");
			}

			char c = m_sText[m_iPos];
			if (c == '(')
			{
				m_iPos++;
				object oValue = ParseOr();
				Expect(")");
				return Operand.OfValue(oValue);
			}
			if (c == '"' || c == '\'')
			{
				return Operand.OfValue(ReadString(c));
			}
			// A number may start with a digit, or with a dot followed by a digit, so ".5" is 0.5.
			if (char.IsDigit(c) || (c == '.' && m_iPos + 1 < m_sText.Length && char.IsDigit(m_sText[m_iPos + 1])))
			{
				return Operand.OfValue(ReadNumber());
			}
			if (PeekIdentifier())
			{
				return ReadName();
			}
			throw Error("Unexpected '" + c + "'");
		}

		private string ReadString(char cQuote)
		{
			StringBuilder pBuilder = new StringBuilder();
			m_iPos++;
			while (m_iPos < m_sText.Length && m_sText[m_iPos] != cQuote)
			{
				char c = m_sText[m_iPos++];
				// Only \n and \t are real escapes; after a backslash any other character stands
				// for itself, so \" gives " and \\ gives \. A backslash as the last character is
				// kept, and the text is then reported unterminated.
				if (c == '\\' && m_iPos < m_sText.Length)
				{
					char e = m_sText[m_iPos++];
					switch (e)
					{
					case 'n': pBuilder.Append('\n'); break;
					case 't': pBuilder.Append('\t'); break;
					default: pBuilder.Append(e); break;
					}
				}
				else
				{
					pBuilder.Append(c);
				}
			}
			if (m_iPos >= m_sText.Length)
			{
				throw Error("Unterminated text");
			}
			m_iPos++;
			return pBuilder.ToString();
		}

		/// <summary>
		/// The suffix picks the type: "1.5" is double, "1.5f" and "2f" are float, and "3L" is long.
		/// A plain integer is int when it fits and long otherwise, such as 5000000000. A sign is
		/// never read here, since unary minus handles it.
		/// </summary>
		private object ReadNumber()
		{
			int iStart = m_iPos;
			bool bReal = false;
			while (m_iPos < m_sText.Length && (char.IsDigit(m_sText[m_iPos]) || m_sText[m_iPos] == '.'))
			{
				if (m_sText[m_iPos] == '.')
				{
					// "1.ToString()" style member access is not a decimal point.
					if (bReal || m_iPos + 1 >= m_sText.Length || !char.IsDigit(m_sText[m_iPos + 1]))
					{
						break;
					}
					bReal = true;
				}
				m_iPos++;
			}
			string sNumber = m_sText.Substring(iStart, m_iPos - iStart);

			if (m_iPos < m_sText.Length && (m_sText[m_iPos] == 'f' || m_sText[m_iPos] == 'F'))
			{
				m_iPos++;
				return float.Parse(sNumber, CultureInfo.InvariantCulture);
			}
			if (bReal)
			{
				return double.Parse(sNumber, CultureInfo.InvariantCulture);
			}
			if (m_iPos < m_sText.Length && (m_sText[m_iPos] == 'L' || m_sText[m_iPos] == 'l'))
			{
				m_iPos++;
				return long.Parse(sNumber, CultureInfo.InvariantCulture);
			}
			long lValue = long.Parse(sNumber, CultureInfo.InvariantCulture);
			if (lValue >= int.MinValue && lValue <= int.MaxValue)
			{
				return (int)lValue;
			}
			return lValue;
		}

		/// <summary>
		/// A keyword, or the start of a member chain: the longest dotted name that is a type.
		/// </summary>
		private Operand ReadName()
		{
			// Names here are either keywords or the start of a type, because expressions have no
			// variables. The name grows one dotted part at a time, and the first form that
			// resolves is taken. For "System.DateTime.Now", System is tried, then System.DateTime
			// resolves, and ".Now" is left to ParsePostfix.
			int iStart = m_iPos;
			string sName = ReadIdentifier();

			switch (sName)
			{
			case "true": return Operand.OfValue(true);
			case "false": return Operand.OfValue(false);
			case "null": return Operand.OfValue(null);
			}

			string sPath = sName;
			while (true)
			{
				Type pType = TryReadGenericType(sPath);
				if (pType == null)
				{
					pType = FindType(sPath);
				}
				if (pType != null)
				{
					return Operand.OfType(pType);
				}

				// A namespace part: the name goes on after the dot.
				int iSaved = m_iPos;
				if (Accept(".") && PeekIdentifier())
				{
					sPath += "." + ReadIdentifier();
					continue;
				}
				m_iPos = iSaved;
				break;
			}

			// The position goes back to the name's start, so the error points at the name.
			m_iPos = iStart;
			throw Error("Unknown name '" + sPath + "'");
		}

		/// <summary>
		/// Reads "&lt;A, B&gt;" after a generic type's name; the position is kept when what follows
		/// is no type argument list (a comparison, for example).
		/// </summary>
		private Type TryReadGenericType(string sName)
		{
			// After a name, "<" either opens type arguments or is a comparison. "<=" is ruled out
			// at once. A failed argument, a missing ">" or an unknown generic type rewinds to the
			// "<". Generic types are looked up by arity, so SingletonClass<Player> is looked up as
			// "SingletonClass`1".
			int iSaved = m_iPos;
			if (!Accept("<") || Peek("="))
			{
				m_iPos = iSaved;
				return null;
			}

			List<Type> lArguments = new List<Type>();
			try
			{
				do
				{
					lArguments.Add(ReadTypeArgument());
				}
				while (Accept(","));

				if (Accept(">"))
				{
					Type pGeneric = FindType(sName + "`" + lArguments.Count);
					if (pGeneric != null)
					{
						return pGeneric.MakeGenericType(lArguments.ToArray());
					}
				}
			}
			catch (EvalException)
			{
			}

			m_iPos = iSaved;
			return null;
		}

		/// <summary>
		/// Reads one type argument, which may be dotted, generic or nested. Unknown names throw
		/// here, and TryReadGenericType catches that and rewinds.
		/// </summary>
		private Type ReadTypeArgument()
		{
			string sPath = ReadIdentifier();
			while (true)
			{
				Type pType = TryReadGenericType(sPath);
				if (pType == null)
				{
					pType = FindType(sPath);
				}
				// A resolved type with no dot after it is the argument. A dot after a resolved
				// type leads to a nested type; a dot after an unresolved part extends a namespace
				// path.
				if (pType != null && !Peek("."))
				{
					return pType;
				}
				if (Accept("."))
				{
					// A nested type goes on from its declaring type.
					string sNext = ReadIdentifier();
					if (pType != null)
					{
						Type pNested = pType.GetNestedType(sNext, BindingFlags.Public | BindingFlags.NonPublic);
						if (pNested != null && !Peek("."))
						{
							return pNested;
						}
						// Deeper nesting goes on by the reflection name "Outer+Inner", which
						// FindType can look up.
						sPath = pType.FullName + "+" + sNext;
					}
					else
					{
						sPath += "." + sNext;
					}
					continue;
				}
				throw Error("Unknown type '" + sPath + "'");
			}
		}

		#endregion

		#region Members

		/// <summary>
		/// Resolves one member after a dot, in this order: a call when "(" follows, then a field,
		/// then a property without index parameters, then, on a type only, a nested type, generic
		/// ones included. Instance members are looked up on the value's runtime type, so members of
		/// a derived type are reachable from a base-typed result.
		/// </summary>
		private Operand ReadMember(Operand pOperand, string sName)
		{
			bool bStatic = pOperand.m_pStaticType != null;
			Type pType = bStatic ? pOperand.m_pStaticType : (pOperand.m_oValue != null ? pOperand.m_oValue.GetType() : null);
			object oTarget = bStatic ? null : pOperand.m_oValue;

			if (pType == null)
			{
				throw Error("'" + sName + "' read on null");
			}

			// Private members are reachable too. FlattenHierarchy lets a static chain reach public
			// and protected statics declared on base types.
			BindingFlags eFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy |
				(bStatic ? BindingFlags.Static : BindingFlags.Instance);

			// Method call
			if (Peek("("))
			{
				m_iPos++;
				List<object> lArgs = new List<object>();
				if (!Accept(")"))
				{
					do
					{
						lArgs.Add(ParseOr());
					}
					while (Accept(","));
					Expect(")");
				}
				return Operand.OfValue(Invoke(pType, oTarget, sName, eFlags, lArgs.ToArray()));
			}

			FieldInfo pField = pType.GetField(sName, eFlags);
			if (pField != null)
			{
				return Operand.OfValue(pField.GetValue(oTarget));
			}

			PropertyInfo pProperty = pType.GetProperty(sName, eFlags);
			if (pProperty != null && pProperty.GetIndexParameters().Length == 0)
			{
				return Operand.OfValue(pProperty.GetValue(oTarget, null));
			}

			if (bStatic)
			{
				Type pNested = pType.GetNestedType(sName, BindingFlags.Public | BindingFlags.NonPublic);
				if (pNested == null)
				{
					pNested = TryReadGenericType(pType.FullName + "+" + sName);
				}
				if (pNested != null)
				{
					return Operand.OfType(pNested);
				}
			}

			throw Error(pType.Name + " has no member '" + sName + "'");
		}

		/// <summary>
		/// Keeps the non-generic method of that name whose arguments convert with the most exact
		/// type matches; a tie keeps the first found, since the score must be strictly higher.
		/// Called with 2, Foo(int) scores 1 and Foo(float) scores 0, so Foo(int) is chosen.
		/// </summary>
		private object Invoke(Type pType, object oTarget, string sName, BindingFlags eFlags, object[] vArgs)
		{
			MethodInfo pBest = null;
			object[] vBestArgs = null;
			int iBestScore = -1;

			MethodInfo[] vMethods = pType.GetMethods(eFlags);
			for (int i = 0; i < vMethods.Length; ++i)
			{
				MethodInfo pMethod = vMethods[i];
				if (pMethod.Name != sName || pMethod.IsGenericMethodDefinition)
				{
					continue;
				}

				object[] vConverted;
				int iScore;
				if (TryConvertArguments(pMethod.GetParameters(), vArgs, out vConverted, out iScore) && iScore > iBestScore)
				{
					pBest = pMethod;
					vBestArgs = vConverted;
					iBestScore = iScore;
				}
			}

			if (pBest == null)
			{
				throw Error(pType.Name + " has no method '" + sName + "' taking " + vArgs.Length + " argument(s)");
			}
			return pBest.Invoke(oTarget, vBestArgs);
		}

		/// <summary>
		/// Fits the arguments to the parameters (missing optional ones take their defaults); the
		/// score counts the arguments that already had the parameter's exact type.
		/// </summary>
		private static bool TryConvertArguments(ParameterInfo[] vParams, object[] vArgs, out object[] vConverted, out int iScore)
		{
			vConverted = null;
			iScore = 0;
			// More arguments than parameters never fit, because a params array is not expanded.
			// Fewer fit only when every missing parameter is optional.
			if (vArgs.Length > vParams.Length)
			{
				return false;
			}

			object[] vResult = new object[vParams.Length];
			for (int i = 0; i < vParams.Length; ++i)
			{
				if (i >= vArgs.Length)
				{
					if (!vParams[i].IsOptional)
					{
						return false;
					}
					vResult[i] = vParams[i].DefaultValue;
					continue;
				}

				object oConverted;
				bool bExact;
				if (!TryConvert(vArgs[i], vParams[i].ParameterType, out oConverted, out bExact))
				{
					return false;
				}
				vResult[i] = oConverted;
				if (bExact)
				{
					iScore++;
				}
			}

			vConverted = vResult;
			return true;
		}

		/// <summary>
		/// Null fits any reference or Nullable type and counts as exact, and an assignable value is
		/// exact only at the very same type. An enum takes a name, ignoring case, or a number. A
		/// primitive takes a number or a bool through Convert, so int 3 becomes 3f for a float. A
		/// string parameter takes any value as text. Anything else, or a conversion that throws,
		/// does not fit.
		/// </summary>
		private static bool TryConvert(object oValue, Type pTarget, out object oResult, out bool bExact)
		{
			oResult = null;
			bExact = false;

			// ref and out parameters never fit, so overloads that have them are never chosen.
			if (pTarget.IsByRef)
			{
				return false;
			}
			if (oValue == null)
			{
				bExact = true;
				return !pTarget.IsValueType || Nullable.GetUnderlyingType(pTarget) != null;
			}

			Type pSource = oValue.GetType();
			if (pTarget.IsAssignableFrom(pSource))
			{
				oResult = oValue;
				bExact = pTarget == pSource;
				return true;
			}

			Type pUnderlying = Nullable.GetUnderlyingType(pTarget) ?? pTarget;
			try
			{
				if (pUnderlying.IsEnum)
				{
					if (oValue is string)
					{
						oResult = Enum.Parse(pUnderlying, (string)oValue, true);
						return true;
					}
					if (IsNumber(oValue))
					{
						oResult = Enum.ToObject(pUnderlying, Convert.ToInt64(oValue, CultureInfo.InvariantCulture));
						return true;
					}
					return false;
				}
				if (pUnderlying.IsPrimitive && (IsNumber(oValue) || oValue is bool))
				{
					oResult = Convert.ChangeType(oValue, pUnderlying, CultureInfo.InvariantCulture);
					return true;
				}
				if (pUnderlying == typeof(string))
				{
					oResult = Convert.ToString(oValue, CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Arrays, lists and strings take an integer index, and a string gives back a char. A
		/// dictionary takes the key exactly as evaluated, without conversion, and gives null for a
		/// missing key instead of throwing.
		/// </summary>
		private object Index(object oTarget, object oIndex)
		{
			if (oTarget == null)
			{
				throw Error("Index on null");
			}

			Array pArray = oTarget as Array;
			if (pArray != null)
			{
				return pArray.GetValue(Convert.ToInt32(oIndex, CultureInfo.InvariantCulture));
			}

			IList pList = oTarget as IList;
			if (pList != null)
			{
				return pList[Convert.ToInt32(oIndex, CultureInfo.InvariantCulture)];
			}

			IDictionary pDictionary = oTarget as IDictionary;
			if (pDictionary != null)
			{
				return pDictionary.Contains(oIndex) ? pDictionary[oIndex] : null;
			}

			string sText = oTarget as string;
			if (sText != null)
			{
				return sText[Convert.ToInt32(oIndex, CultureInfo.InvariantCulture)];
			}

			throw Error(oTarget.GetType().Name + " can't be indexed");
		}

		#endregion

		#region Values

		private static bool IsNumber(object oValue)
		{
			return oValue is int || oValue is long || oValue is float || oValue is double || oValue is short ||
				oValue is byte || oValue is sbyte || oValue is uint || oValue is ulong || oValue is ushort ||
				oValue is decimal;
		}

		private static bool IsReal(object oValue)
		{
			return oValue is float || oValue is double || oValue is decimal;
		}

		/// <summary>
		/// null, false, zero and "" are false. A string that bool.TryParse reads, such as "False",
		/// gives that value. Every other string and every other object is true.
		/// </summary>
		private bool ToBool(object oValue)
		{
			if (oValue is bool)
			{
				return (bool)oValue;
			}
			if (oValue == null)
			{
				return false;
			}
			if (IsNumber(oValue))
			{
				return Convert.ToDouble(oValue, CultureInfo.InvariantCulture) != 0.0;
			}
			string sText = oValue as string;
			if (sText != null)
			{
				bool bValue;
				if (bool.TryParse(sText, out bValue))
				{
					return bValue;
				}
				return sText.Length > 0;
			}
			return true;
		}

		/// <summary>
		/// Enums count as their numeric value. A float, double or decimal operand makes the result
		/// double, so 1.5f * 2 gives 3.0. Otherwise the work is done in long, and the result goes
		/// back to int when neither operand was long and it fits; 2000000000 + 2000000000 stays
		/// long 4000000000.
		/// </summary>
		private object Arithmetic(char cOp, object oLeft, object oRight)
		{
			if (oLeft is Enum) oLeft = Convert.ToInt64(oLeft, CultureInfo.InvariantCulture);
			if (oRight is Enum) oRight = Convert.ToInt64(oRight, CultureInfo.InvariantCulture);

			if (!IsNumber(oLeft) || !IsNumber(oRight))
			{
				throw Error("Operator '" + cOp + "' needs numbers");
			}

			if (IsReal(oLeft) || IsReal(oRight))
			{
				double a = Convert.ToDouble(oLeft, CultureInfo.InvariantCulture);
				double b = Convert.ToDouble(oRight, CultureInfo.InvariantCulture);
				switch (cOp)
				{
				case '+': return a + b;
				case '-': return a - b;
				case '*': return a * b;
				case '/': return a / b;
				default: return a % b;
				}
			}

			long l = Convert.ToInt64(oLeft, CultureInfo.InvariantCulture);
			long r = Convert.ToInt64(oRight, CultureInfo.InvariantCulture);
			long lResult;
			switch (cOp)
			{
			case '+': lResult = l + r; break;
			case '-': lResult = l - r; break;
			case '*': lResult = l * r; break;
			case '/':
				// Only the integer branch checks for zero; in the double branch 1.0 / 0 gives
				// infinity and 1.0 % 0 gives NaN.
				if (r == 0) throw Error("Division by zero");
				lResult = l / r;
				break;
			default:
				if (r == 0) throw Error("Division by zero");
				lResult = l % r;
				break;
			}

			if ((oLeft is long || oRight is long) || lResult < int.MinValue || lResult > int.MaxValue)
			{
				return lResult;
			}
			return (int)lResult;
		}

		/// <summary>
		/// null equals only null. An enum and a string compare the enum's name ignoring case, so
		/// RESOURCE_TYPE.Thorium == "thorium" is true. An enum and a number compare by value, and
		/// two numbers compare as double, so 1 == 1.0 is true. Anything else uses Equals, so "1" ==
		/// 1 is false.
		/// </summary>
		private static bool AreEqual(object oLeft, object oRight)
		{
			if (oLeft == null || oRight == null)
			{
				return oLeft == null && oRight == null;
			}
			if (oLeft is Enum && oRight is string)
			{
				return string.Equals(oLeft.ToString(), (string)oRight, StringComparison.OrdinalIgnoreCase);
			}
			if (oRight is Enum && oLeft is string)
			{
				return string.Equals(oRight.ToString(), (string)oLeft, StringComparison.OrdinalIgnoreCase);
			}
			if (oLeft is Enum && IsNumber(oRight)) oLeft = Convert.ToInt64(oLeft, CultureInfo.InvariantCulture);
			if (oRight is Enum && IsNumber(oLeft)) oRight = Convert.ToInt64(oRight, CultureInfo.InvariantCulture);
			if (IsNumber(oLeft) && IsNumber(oRight))
			{
				return Convert.ToDouble(oLeft, CultureInfo.InvariantCulture) == Convert.ToDouble(oRight, CultureInfo.InvariantCulture);
			}
			return oLeft.Equals(oRight);
		}

		/// <summary>
		/// Numbers, enums included, are ordered as double, and strings ordinally. Other values are
		/// ordered only when both share one IComparable type. A null or mixed types throw, so "x"
		/// &lt; 1 is an error rather than false.
		/// </summary>
		private int Compare(object oLeft, object oRight)
		{
			if (oLeft is Enum) oLeft = Convert.ToInt64(oLeft, CultureInfo.InvariantCulture);
			if (oRight is Enum) oRight = Convert.ToInt64(oRight, CultureInfo.InvariantCulture);

			if (IsNumber(oLeft) && IsNumber(oRight))
			{
				return Convert.ToDouble(oLeft, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(oRight, CultureInfo.InvariantCulture));
			}
			if (oLeft is string && oRight is string)
			{
				return string.CompareOrdinal((string)oLeft, (string)oRight);
			}
			IComparable pComparable = oLeft as IComparable;
			if (pComparable != null && oRight != null && oLeft.GetType() == oRight.GetType())
			{
				return pComparable.CompareTo(oRight);
			}
			throw Error("Can't compare " + (oLeft == null ? "null" : oLeft.GetType().Name) + " with " + (oRight == null ? "null" : oRight.GetType().Name));
		}

		#endregion
	}

	#endregion
}
