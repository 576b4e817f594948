using System;
using XPlan.Entities;
using XPlan.Logic;

namespace XPlan.Filters
{
	/// <summary>
	/// Parses a string expression that represents a filter and returns a corresponding Filter object.
	/// </summary>
	public class FilterParser
	{
		/// <summary>Syntactic token types.</summary>
		public enum TokenType
		{
			None=0, End,
			Identifier, 
			ValuePlainString, ValueQuotedString,
			ValueNumber, ValueDate, ValueTime,
			OperatorEqual, OperatorDifferent, OperatorLess, 
			OperatorLessEqual, OperatorGreater, OperatorGreaterEqual,
			ParenthesisOpen, ParenthesisClose,
			ConnectorAnd, ConnectorOr,
		};
		/// <summary>Internal states of the parser when analyzing the string.</summary>
		private enum ParsingState
		{
			Ready, ReadingId, ReadingOperator, ReadingValue
		};

		/// <summary>
		/// The possible characters to remove when trying to interpret the string as a value.
		/// </summary>
		private char[] trimChars = { ' ', '"' };
		/// <summary>
		/// Returns the filter represented by the expression..
		/// </summary>
		public bool TryParse(string expression, out Filter filter)
		{
			// Both the FormatException from the parser and the ArgumentException from the
			// tokenizer end here, so any syntax error gives false with a null filter.
			try {
				filter = this.Parse(expression);
				return true;
			}
			catch(Exception) {
				filter = null;
				return false;
			}
		}

		/// <summary>
		/// Returns the filter represented by the expression..
		/// </summary>
		public Filter Parse(string expression)
		{
			// Returns null for an empty or whitespace-only expression. Each 'and'/'or' parses the
			// whole rest of the string recursively, so connectors are right-associative and have
			// no precedence. For example, "a=1 or b=2 and c=3" becomes Or(a, And(b, c)), and "a=1
			// and b=2 or c=3" becomes And(a, Or(b, c)).
			Filter filter = null;
			string v = "";
			string remaining = expression;
			Filter f;
			
			TokenType type = TokenType.None;

			do {
				// A leading parenthesized group comes back already parsed as a whole, so the text
				// left over starts after its closing parenthesis.
				f = this.ParseFirstExpression(remaining, out remaining);
				if(f!=null) {
					if(filter==null) {
						filter = f;
					}
					else {
						filter = new AndFilter(filter, f);
					}
					//now let's account for optional connectors.
					if(this.NextIsConnector(remaining)) {
						// After a connector, the recursion consumes everything and the text is
						// cleared, so the next pass of the loop finds nothing and stops.
						type = this.ParseFirstToken(remaining, TokenType.None, out v, out remaining);
						if(type==TokenType.ConnectorAnd) {
							Filter f2 = this.Parse(remaining);
							remaining = "";
							if(f2==null) {
								throw new FormatException("Invalid syntax (missing the right part of an 'and').");
							}
							filter = new AndFilter(filter, f2);
						}
						else if(type==TokenType.ConnectorOr) {
							Filter f2 = this.Parse(remaining);
							remaining = "";
							if(f2==null) {
								throw new FormatException("Invalid syntax (missing the right part of an 'or').");
							}
							filter = new OrFilter(filter, f2);
						}
						else if(type!=TokenType.End) {
							throw new FormatException("Invalid syntax (unexpected '"+v+"').");
						}
					}
					else if(!this.NextIsEnd(remaining)) {
						//implicit and operator
						Filter f2 = this.Parse(remaining);
						// Two terms side by side with no connector, as in "a=1 b=2", are joined
						// with 'and'. The recursion has consumed the rest.
						remaining = "";
						if(f2==null) {
							throw new FormatException("Invalid syntax (missing the right part of an 'and').");
						}
						filter = new AndFilter(filter, f2);
					}
				}
			}
			while(f!=null);
			return filter;
		}

		/// <summary>
		/// Returns the text between a leading '(' and its matching ')', and puts what follows that
		/// ')' in remainder. Parentheses inside double quotes are not counted. For example, "(a=1
		/// or (b=2)) c=3" returns "a=1 or (b=2)" with remainder " c=3". Without a leading '(' it
		/// returns an empty string and the trimmed expression.
		/// </summary>
		public string PeelParentheses(string expression, out string remainder)
		{
			string expr = expression.Trim();
			string ret = "";
			if(expr.StartsWith("(")) {
				
				// n is the nesting depth, starting at 1 for the opening parenthesis already seen.
				// n2 is 1 inside a quoted run and 0 outside, and each quote toggles it.
				int n = 1;
				int n2 = 0;
				for(int i=1; i<expr.Length; i++) {
					char c = expr[i];
					if(c=='(' && n2<=0) {
						n++;
					}
					else if(c==')' && n2<=0) {
						n--;
						if(n<=0) {
							remainder = expr.Substring(i+1);
							return ret;
						}
					}
					else if(c=='"' && n2<=0) {
						n2++;
					}
					else if(c=='"') {
						n2--;
					}
					ret += c.ToString();
				}
				// Running out of characters while the depth is above zero means the group was
				// never closed.
				throw new FormatException("Invalid syntax (invalid use of parentheses).");
			}
			remainder = expr;
			return "";
		}

		/// <summary>
		/// Analyzes the string (which should start with the first part of the filtering expression) 
		/// and extracts the first filter of the expression.
		/// </summary>
		private Filter ParseFirstExpression(string expression, out string remainder)
		{
			string id = "";
			Filter f = null;
			
			// A null remainder is harmless here because the caller stops as soon as a null filter
			// comes back.
			if(string.IsNullOrWhiteSpace(expression)) {
				//end of expression.
				remainder = null;
				return null;
			}

			if(expression.Trim().StartsWith(")")) {
				throw new FormatException("Invalid syntax (invalid use of parentheses).");
			}
			else if(expression.Trim().StartsWith("(")) {
				// Peeling the group first means the tokenizer never meets the group's closing
				// parenthesis. The inner text is parsed as a full expression of its own.
				id = this.PeelParentheses(expression, out remainder);
				return this.Parse(id);
			}
			FilterFieldType t;
			TokenType stp = TokenType.None;  
			TokenType tp = TokenType.None;  
			remainder = expression.Trim();
			// With no previous token, a leading word is read as an identifier and a leading quote
			// as a quoted string. Anything else cannot start a term.
			tp = this.ParseFirstToken(expression, stp, out id, out remainder);
			
			if(tp==TokenType.None || tp==TokenType.End) {
				return null;
			}
			else if(tp==TokenType.Identifier) {
				// This peeks without consuming anything. Only an operator directly after the word
				// makes it a field comparison; otherwise the word is a free-text search.
				if(this.NextIsOperator(remainder, tp)) {
					if(!FilterFieldTypes.TryGetTypeBySyntaxName(id, out t)) {
						throw new FormatException("Unsupported property ('"+id+"').");
					}
					stp = tp;
					tp = this.ParseFirstToken(remainder, stp, out id, out remainder);
					// ToOperator throws for any token that is not one of the six comparison
					// operators.
					FilterOperators ops = Filter.ToOperators(ToOperator(tp));
					if(!t.Allows(ops)) {
						throw new FormatException("Invalid operator ('"+id+"').");
					}
					// From here stp holds the operator token, which GetFilter uses to pick the
					// filter class.
					stp = tp;
					tp = this.ParseFirstToken(remainder, stp, out id, out remainder);
					if(tp==TokenType.ValuePlainString) {
						
						FilterConstValue? fcv;
						// Keywords match case-insensitively and are tried before text and effort,
						// so even a field that accepts text turns "today" into the constant rather
						// than the word.
						if(id.ToLower()=="null") {
							fcv = FilterConstValue.Null;
						}
						else if(id.ToLower()=="now") {
							fcv = FilterConstValue.Now;
						}
						else if(id.ToLower()=="today") {
							fcv = FilterConstValue.Today;
						}
						else if(id.ToLower()=="tomorrow") {
							fcv = FilterConstValue.Tomorrow;
						}
						else if(id.ToLower()=="aftertomorrow") {
							fcv = FilterConstValue.AfterTomorrow;
						}
						else if(id.ToLower()=="yesterday") {
							fcv = FilterConstValue.Yesterday;
						}
						else if(id.ToLower()=="past") {
							fcv = FilterConstValue.Past;
						}
						else if(id.ToLower()=="future") {
							fcv = FilterConstValue.Future;
						}
						else if(id.ToLower()=="recurrent") {
							fcv = FilterConstValue.Recurrent;
						}
						else {
							fcv = null;
						}

						if(fcv!=null) {
							if(t.Allows(ops, (FilterConstValue)fcv)) {
								if(fcv==FilterConstValue.Null) {
									// The null keyword is stored as a null value, not as
									// FilterConstValue.Null.
									f = GetFilter(t.Field, stp, null);
								}
								else {
									f = GetFilter(t.Field, stp, (FilterConstValue)fcv);
								}
								return f;
							}
							else {
								throw new FormatException("Invalid value ('"+id+"').");
							}
						}
						else if(t.Allows(ops, FilterValueType.String)) {
							f = GetFilter(t.Field, stp, id);
							return f;
						}
						else if(t.Allows(ops, FilterValueType.Effort)) {
							// Reached only for bare words that are not keywords. The effort is
							// stored as its TotalDays.
							Effort value = new Effort(0);
							if(Effort.TryParse(id, out value)) {
								f = GetFilter(t.Field, stp, value.TotalDays);
								return f;
							}
							else {
								throw new FormatException("Invalid value ('"+id+"').");
							}
						}
						else {
							throw new FormatException("Invalid text value ('"+id+"').");
						}
					}
					else if(tp==TokenType.ValueQuotedString) {
						if(t.Allows(ops, FilterValueType.String)) {
							f = GetFilter(t.Field, stp, id);
							return f;
						}
						else {
							throw new FormatException("Invalid text value ('"+id+"').");
						}
					}
					else if(tp==TokenType.ValueNumber) {
						// A number goes to the first kind the field accepts: a number, then an
						// hour of the day, then text.
						if(t.Allows(ops, FilterValueType.Number)) {
							float tmp;
							if(float.TryParse(id, out tmp)) {
								f = GetFilter(t.Field, stp, tmp);
								return f;
							}
							else {
								throw new FormatException("Invalid numeric value ('"+id+"').");
							}
						}
						else if(t.Allows(ops, FilterValueType.Time)) {
							// A whole number is taken as an hour of the day, so "14" becomes
							// "14:00", which is 14 hours. A decimal such as "14.5" fails
							// int.TryParse and is rejected.
							int tmp;
							TimeSpan tmp2;
							if( int.TryParse(id, out tmp) && 
								TimeSpan.TryParse(id+":00", out tmp2)) {
								f = GetFilter(t.Field, stp, tmp2);
								return f;
							}
							else {
								throw new FormatException("Invalid numeric value ('"+id+"').");
							}
						}
						else if(t.Allows(ops, FilterValueType.String)) {
							//default search
							f = GetFilter(t.Field, stp, id);
							return f;
						}
						else {
							throw new FormatException("Invalid value ('"+id+"').");
						}
					}
					else if(tp==TokenType.ValueDate) {
						if(t.Allows(ops, FilterValueType.Date)) {
							DateTime tmp;
							if(DateTime.TryParse(id, out tmp)) {
								f = GetFilter(t.Field, stp, tmp);
								return f;
							}
							else {
								throw new FormatException("Invalid date value ('"+id+"').");
							}
						}
						else if(t.Allows(ops, FilterValueType.String)) {
							//default search
							f = GetFilter(t.Field, stp, id);
							return f;
						}
						else {
							throw new FormatException("Invalid value ('"+id+"').");
						}
					}
					else if(tp==TokenType.ValueTime) {
						if(t.Allows(ops, FilterValueType.Time)) {
							TimeSpan tmp;
							if(TimeSpan.TryParse(id, out tmp)) {
								f = GetFilter(t.Field, stp, tmp);
								return f;
							}
							else {
								throw new FormatException("Invalid date value ('"+id+"').");
							}
						}
						else if(t.Allows(ops, FilterValueType.String)) {
							//default search
							f = GetFilter(t.Field, stp, id);
							return f;
						}
						else {
							throw new FormatException("Invalid value ('"+id+"').");
						}
					}
					else {
						throw new FormatException("Invalid value ('"+id+"').");
					}
				}
				else {
					//If no op is used, then it's a default search for string values.
					f = GetDefaultSearchFilter(id);
					return f;
				}
			}
			else if(tp==TokenType.ValueQuotedString) {
				//If no op is used, then it's a default search for string values.
				f = GetDefaultSearchFilter(id);
				return f;
			}
			else {
				//Unexpected value (must be an identifier which should be followed by an operator or a quoted string).
				throw new FormatException("Unsupported syntax ('"+id+"').");
			}
		}

		/// <summary>
		/// Converts the specified string type token to the correct corresponding <see cref="FilterOperator"/> value.
		/// </summary>
		protected FilterOperator ToOperator(TokenType token)
		{
			if(token==TokenType.OperatorEqual) {
				return FilterOperator.Equal;
			}
			else if(token==TokenType.OperatorDifferent) {
				return FilterOperator.Different;
			}
			else if(token==TokenType.OperatorLess) {
				return FilterOperator.Less;
			}
			else if(token==TokenType.OperatorLessEqual) {
				return FilterOperator.LessEqual;
			}
			else if(token==TokenType.OperatorGreater) {
				return FilterOperator.Greater;
			}
			else if(token==TokenType.OperatorGreaterEqual) {
				return FilterOperator.GreaterEqual;
			}
			else {
				throw new FormatException("Invalid operator ('"+token.ToString()+"').");
			}
		}
		
		/// <summary>
		/// Analyzes the string (which should start with the id of a property) and extracts the first token of the expression.
		/// </summary>
		/// <param name="expression">The expression being analyzed.</param>
		/// <param name="readString">The read portion of the expression.</param>
		/// <param name="remainingString">The remainder of the expression.</param>
		/// <returns>Returns the type of the read token.</returns>
		public FilterParser.TokenType ParseFirstToken(string expression, TokenType prevToken, out string readString, out string remainingString)
		{
			// This is a character-by-character state machine, and prevToken decides how the first
			// character is read. After an operator, whitespace is skipped, a digit, '.' or ','
			// starts a number, a quote starts a quoted string, and anything else starts a plain
			// string. '<' and '>' count as operators only right after an identifier, while '='
			// always does. A character that ends a token is put back at the front of
			// remainingString.
			char c;
			TokenType type = TokenType.None;
			string result = "";
			string remaining = expression;
			while(remaining.Length>0) {
				c = remaining.ToCharArray()[0];
				result += c.ToString();
				remaining = remaining.Substring(1);
				if(type==TokenType.None) { //no token form has been confirmed yet.
					if(!char.IsDigit(c) && c!='.' && c!=',' && c!='"' && !char.IsWhiteSpace(c) &&
						IsOperator(prevToken)) {
						type = TokenType.ValuePlainString;
					}
					else if(c=='"') {
						type = TokenType.ValueQuotedString;
						result = result.Substring(0, result.Length-1);
					}
					else if((char.IsDigit(c) || c=='.' || c==',') && IsNumericOperator(prevToken)) {
						type = TokenType.ValueNumber;
					}
					else if(c=='=') {
						type = TokenType.OperatorEqual;
						readString = result;
						remainingString = remaining;
						return type;
					}
					else if(c=='<' && prevToken==TokenType.Identifier) {
						type = TokenType.OperatorLess;
					}
					else if(c=='>' && prevToken==TokenType.Identifier) {
						type = TokenType.OperatorGreater;
					}
					else if(c=='(' && prevToken==TokenType.Identifier) {
						type = TokenType.ParenthesisOpen;
						readString = result;
						remainingString = remaining;
						return type;
					}
					else if(c==')' && prevToken==TokenType.Identifier) {
						type = TokenType.ParenthesisClose;
						readString = result;
						remainingString = remaining;
						return type;
					}
					else if(char.IsWhiteSpace(c)) {
						// Whitespace before an identifier or quoted term is dropped, so it never
						// reaches the token text.
						result = "";
					}
					else { //any other char is considered as a word of an identifier.
						type = TokenType.Identifier;
					}
				}
				else {
					if(type==TokenType.OperatorLess) {
						if(c=='=') {
							type = TokenType.OperatorLessEqual;
							readString = result;
							remainingString = remaining;
							return type;
						}
						else if(c=='>') {
							// "<>" is the spelling for 'different'.
							type = TokenType.OperatorDifferent;
							readString = result;
							remainingString = remaining;
							return type;
						}
						else {
							//operator triggering needs to be reversed.
							result = result.Substring(0, result.Length-1);
							// The character after '<' belongs to the next token, so it is given
							// back and readString is just "<".
							remaining = c.ToString() + remaining; 
							readString = result;
							remainingString = remaining;
							return type;
						}
					}
					else if(type==TokenType.OperatorGreater) {
						if(c=='=') {
							type = TokenType.OperatorGreaterEqual;
							readString = result;
							remainingString = remaining;
							return type;
						}
						else {
							//operator triggering needs to be reversed.
							result = result.Substring(0, result.Length-1);
							remaining = c.ToString() + remaining; 
							readString = result;
							remainingString = remaining;
							return type;
						}
					}
					else if(type==TokenType.Identifier) {
						// An identifier ends at the first character that is not a letter or digit.
						// For example, "state=x" yields "state" and leaves "=x" for the operator.
						if(!char.IsLetterOrDigit(c)) {
							result = result.Substring(0, result.Length-1);
							remaining = c.ToString() + remaining; //accounting for reversal beause of the trigger
							// Connector words are recognized case-insensitively only when the
							// whole word matches.
							if(result.ToLower()=="and") {
								type = TokenType.ConnectorAnd;
							}
							else if(result.ToLower()=="or") {
								type = TokenType.ConnectorOr;
							}
							readString = result;
							remainingString = remaining;
							return type;
						}
					}
					else if(type==TokenType.ValuePlainString) {
						if(c=='"') {
							throw new ArgumentException("Unexpected double quotes.");
						}
						else if(char.IsLetterOrDigit(c)) {
							continue;
						}
						else {
							result = result.Substring(0, result.Length-1);
							remaining = c.ToString() + remaining; //accounting for reversal beause of the trigger
							break;
						}
					}
					else if(type==TokenType.ValueQuotedString) {
						// An unterminated quote runs to the end of the expression and keeps
						// everything after it.
						if(c=='"') {
							result = result.Substring(0, result.Length-1);
							break;
						}
						else {
							continue;
						}
					}
					else if(type==TokenType.ValueNumber) {
						if(c=='/' || c=='-') { //tats is used as date, ex.: field='2010/2/3' or field ='2000-07-07'
							type = TokenType.ValueDate;
							//continue
						}
						else if(c==':') { //tats is used as time, ex. min mod=14:23
							type = TokenType.ValueTime;
						}
						else if(char.IsWhiteSpace(c) || char.IsSeparator(c)) {
							result = result.Substring(0, result.Length-1);
							remaining = c.ToString() + remaining; //accounting for reversal beause of the trigger
							break;
						}
						else if(!char.IsDigit(c) && c!='.' && c!=',') {
							//mixture of letters and numbers. It's just a plain string
							type = TokenType.ValuePlainString;
							//continue reading plain string...
						}
					}
					else if(type==TokenType.ValueDate) {
						if(c=='/' || c=='-' || char.IsDigit(c)) {
							continue;
						}
						else {
							DateTime dt;
							if(!DateTime.TryParse(result, out dt)) {
								throw new ArgumentException("Invalid value.");
							}
							// The character that ended the date is given back for the next token.
							result = result.Substring(0, result.Length-1);
							remaining = c.ToString() + remaining; //accounting for reversal beause of the trigger
							break;
						}
					}
					else if(type==TokenType.ValueTime) {
						if(!(c==':' || char.IsDigit(c))) {
							TimeSpan dt;
							if(!TimeSpan.TryParse(result, out dt)) {
								throw new ArgumentException("Invalid value.");
							}
							result = result.Substring(0, result.Length-1);
							remaining = c.ToString() + remaining; //accounting for reversal beause of the trigger
							break;
						}
					}
				}
			}
			// If only whitespace was read, this is the end of the expression; any other unread
			// text is an error.
			if(type==TokenType.None) {
				//parse error.
				if(result.Trim().Length>0) {
					throw new ArgumentException("Unrecognized '"+result+"' token.");
				}
				else {
					type = TokenType.End;
				}
			}
			else {
				if(type==TokenType.ValuePlainString) {
					if(result.StartsWith("\"") && result.EndsWith("\"")) {
						result = result.Substring(1, result.Length-2);
						type = TokenType.ValueQuotedString;
					}
				}
				else if(type==TokenType.ValueNumber) {
					// Both ',' and '.' become the decimal separator of the current culture, which
					// float.TryParse reads, so "1,5" and "1.5" read the same. For example, "1,5"
					// becomes "1.5" where that separator is '.'.
					result = result.Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
					result = result.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
				}
				else if(type==TokenType.ValueDate) {
					DateTime tmp;
					if(!DateTime.TryParse(result, out tmp)) {
						throw new ArgumentException("Invalid value.");
					}
				}
				else if(type==TokenType.ValueTime) {
					TimeSpan tm;
					if(!TimeSpan.TryParse(result, out tm)) {
						throw new ArgumentException("Invalid value.");
					}
				}
			}
			readString = result;
			remainingString = remaining;
			return type;
		}

		private Filter GetDefaultSearchFilter(object value)
		{
			// Free-text terms become an equality on the Find field. A value that is not a string
			// becomes null.
			return new EqualFilter(FilterField.Find, value as string);
		}

		private Filter GetFilter(FilterField id, TokenType op, object value)
		{
			Filter ret;
			// op must be the operator token, not the value token.
			if(!IsOperator(op)) {
				throw new ArgumentOutOfRangeException("Invalid filtering operator.");
			}

			if(op==TokenType.OperatorEqual) {
				ret = new EqualFilter(id, value);
			}
			else if(op==TokenType.OperatorDifferent) {
				ret = new DifferentFilter(id, value);
			}
			else if(op==TokenType.OperatorGreater) {
				ret = new GreaterFilter(id, value);
			}
			else if(op==TokenType.OperatorGreaterEqual) {
				ret = new GreaterEqualFilter(id, value);
			}
			else if(op==TokenType.OperatorLess) {
				ret = new LessFilter(id, value);
			}
			else if(op==TokenType.OperatorLessEqual) {
				ret = new LessEqualFilter(id, value);
			}
			else {
				throw new FormatException("Unexpected operator in filter.");
			}
			return ret;
		}

		/// <summary>
		/// Operators and connectors are classified by the TokenType member's name, so renaming a
		/// member changes how it is treated.
		/// </summary>
		private static bool IsOperator(TokenType t)
		{
			return t.ToString().Contains("Operator");
		}

		private bool NextIsOperator(string expression, TokenType prevToken)
		{
			string id;
			string remaining;
			return FilterParser.IsOperator(this.ParseFirstToken(expression, prevToken, out id, out remaining));
		}

		private static bool IsNumericOperator(TokenType t)
		{
			// Every current operator name contains one of these words, so this is true exactly
			// when IsOperator is.
			return t.ToString().Contains("Operator") &&
				(t.ToString().Contains("Equal") || t.ToString().Contains("Different") ||
				t.ToString().Contains("Greater") || t.ToString().Contains("Less"));
		}
		
		private static bool IsIdentityOperator(TokenType t)
		{
			return t.ToString().Contains("Operator") && 
				(t.ToString().Contains("Equal") || t.ToString().Contains("Different"));
		}

		private static bool IsConnector(TokenType t)
		{
			return t.ToString().Contains("Connector");
		}
		
		private bool NextIsConnector(string expression)
		{
			// The next word is tokenized, so a search word such as "orange" is no connector.
			string id;
			string remaining;
			return FilterParser.IsConnector(this.ParseFirstToken(expression, TokenType.None, out id, out remaining));
		}

		private bool NextIsEnd(string expression)
		{
			if(expression.Trim()=="") {
				return true;
			}
			return false;
		}

	}
}
