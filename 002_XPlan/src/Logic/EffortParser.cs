/*
 * Parses effort text such as "1d 4h", "2.5" or ">1d <3d" into an Effort or a Range<Effort>.
 * ReadToken splits the text into value, unit and operator tokens and keeps its progress in the
 * shared token, remainder and tokenType fields. ParseValueInRange consumes numbers and units until
 * an operator, which UndoToken pushes back. ParseRange then applies each operator to a bound.
 * Because that state lives on the instance, one parser cannot run two parses at once, and each
 * public call starts by resetting remainder.
 */
using System;
using Common;

namespace XPlan.Logic
{
    public class EffortParser
    {
        private enum TokenType
        {
            None,
            End,
            Value,
            Unit,
            Operator,
        }


        /// <summary>
        /// Unit words are matched case-insensitively under the current culture, so "D", "Hours" and
        /// "MIN" are accepted.
        /// </summary>
        string[] dayUnit = new string[] { "d", "day", "days" };
        string[] hourUnit = new string[] { "h", "hour", "hours" };
        string[] minuteUnit = new string[] { "m", "min", "minute", "minutes" };

        /// <summary>
        /// Last token read; UndoToken can put it back in front of remainder.
        /// </summary>
        string token = "";
        /// <summary>
        /// Unconsumed text, kept trimmed by ReadToken, so an empty string means the input is used
        /// up.
        /// </summary>
        string remainder = "";
        TokenType tokenType;

        public Range<Effort> ParseRange(string s)
        {
            Range<Effort> range = new Range<Effort>();
            range.Min = null;
            range.Max = null;
            // s must not be null, because the loop reads its Length; an empty s skips the loop and
            // leaves both bounds null for the IsValid check.
            remainder = s;

            while (remainder.Length > 0)
            {
                this.ReadToken();
                if (tokenType == TokenType.None || tokenType == TokenType.End)
                {
                    break;
                }
                else
                    if (tokenType == TokenType.Operator)
                {
                    // An operator must be followed by more text, so "1d <" throws here.
                    if (remainder.Length < 1)
                    {
                        throw new ArgumentException("Invalid effort syntax.");
                    }
                    else
                    if (token == "<=")
                    {
                        // "<" and "<=" both set Max, and ">" and ">=" both set Min, with no
                        // difference between strict and inclusive forms. Repeating a bound, as in
                        // "<1d <2d", throws.
                        if (!(range.Max != null))
                        {
                            range.Max = ParseValueInRange();
                        }
                        else
                        {
                            throw new ArgumentException("Invalid effort syntax.");
                        }
                    }
                    else
                    if (token == "<")
                    {
                        if (!(range.Max != null))
                        {
                            range.Max = ParseValueInRange();
                        }
                        else
                        {
                            throw new ArgumentException("Invalid effort syntax.");
                        }
                    }
                    else
                    if (token == ">")
                    {
                        if (!(range.Min != null))
                        {
                            range.Min = ParseValueInRange();
                        }
                        else
                        {
                            throw new ArgumentException("Invalid effort syntax.");
                        }
                    }
                    else
                    if (token == ">=")
                    {
                        if (!(range.Min != null))
                        {
                            range.Min = ParseValueInRange();
                        }
                        else
                        {
                            throw new ArgumentException("Invalid effort syntax.");
                        }
                    }
                    else
                    if (token == "=")
                    {
                        // An explicit "=" sets both bounds to one value and is allowed only before
                        // any other bound, so "=1d" reads like "1d".
                        if (!(range.Min != null) && (range.Max == null))
                        {
                            range.Min = ParseValueInRange();
                            range.Max = range.Min;
                        }
                        else
                        {
                            throw new ArgumentException("Invalid effort syntax.");
                        }

                    }
                    else
                    {
                        throw new ArgumentException("Invalid effort syntax.");
                    }

                }
                else
                if (tokenType == TokenType.Value)
                {
                    // A bare number starts an exact value; the token is put back so
                    // ParseValueInRange can read it together with its unit.
                    UndoToken();
                    if (!(range.Min != null) && (range.Max == null))
                    {
                        range.Min = ParseValueInRange();
                        range.Max = range.Min;
                    }

                }
                else
                {
                    // A leading unit token throws here, such as "d" alone or the "-" in "-1d",
                    // since any character that is not a digit, separator, operator or space counts
                    // as a unit.
                    throw new ArgumentException("Invalid effort syntax.");
                }
            }

            if (!range.IsValid())
            {
                throw new ArgumentException("Invalid effort syntax.");
            }

            return range;

        }

        private void UndoToken()
        {
            // Whitespace that separated the token from the remainder is not restored, since
            // ReadToken had already trimmed it.
            tokenType = TokenType.None;
            remainder = token + remainder;
            token = "";
        }

        public Effort Parse(string s)
        {
            remainder = s.Trim();
            // A single value must take up the whole text. "1d" parses; "<1d" fails inside
            // ParseValueInRange; "1d <2d" leaves an operator behind and throws below.
            var e = ParseValueInRange();
            if (!string.IsNullOrWhiteSpace(remainder))
            {
                throw new ArgumentException("Invalid effort syntax.");
            }
            return e;
        }

        /// <summary>
        /// Reads numbers with units until an operator, which is put back for the caller. Each unit
        /// may appear once and needs a number before it. Parts are summed in days, so "1d 4h 30m"
        /// is 1 + 4/8 + 30/480 = 1.5625 days, or 750 minutes. A number with no unit counts as days
        /// when it stands alone, so "2.5" is 1200 minutes.
        /// </summary>
        private Effort ParseValueInRange()
        {
            float? days = null;
            float? hours = null;
            float? minutes = null;
            string valToken = "";
            string unitToken = "";

            while (remainder.Length > 0)
            {
                ReadToken();

                if (tokenType == TokenType.Value)
                {
                    if (!string.IsNullOrEmpty(valToken))
                    {
                        // Two numbers in a row within one value are rejected, so Parse("1 2d")
                        // throws.
                        throw new ArgumentException("Invalid effort syntax.");
                    }
                    // Number text goes through Common.Common.ToCurrentDecimalSeparator before
                    // float.Parse reads it under the current culture; ReadToken accepts both '.'
                    // and ',' inside numbers.
                    valToken = Common.Common.ToCurrentDecimalSeparator(token);
                }
                else
                if (tokenType == TokenType.Unit)
                {
                    if (string.IsNullOrEmpty(valToken))
                    {
                        throw new ArgumentException("Invalid effort syntax.");
                    }

                    unitToken = token;

                    if (Common.Common.IndexOf(unitToken, dayUnit, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        if (days != null)
                        {
                            throw new ArgumentException("Invalid effort syntax.");
                        }
                        days = float.Parse(valToken);

                    }
                    else
                    if (Common.Common.IndexOf(unitToken, hourUnit, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        if (hours != null)
                        {
                            throw new ArgumentException("Invalid effort syntax.");
                        }
                        hours = float.Parse(valToken);

                    }
                    else
                    if (Common.Common.IndexOf(unitToken, minuteUnit, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        if (minutes != null)
                        {
                            throw new ArgumentException("Invalid effort syntax.");
                        }
                        minutes = float.Parse(valToken);

                    }
                    else
                    {
                        throw new ArgumentException("Invalid effort syntax.");
                    }
                    valToken = "";

                }
                else
                    if (tokenType == TokenType.Operator)
                {
                    // The operator belongs to the caller, ParseRange, so it is put back and this
                    // value ends.
                    UndoToken();
                    break;
                }
                else
                if (tokenType != TokenType.End)
                {
                    throw new ArgumentException("Invalid effort syntax.");
                }
            }

            // A trailing number with no unit after unit parts, as in "1d 4", is an error rather
            // than a default.
            if ((days != null || hours != null || minutes != null) && !string.IsNullOrEmpty(valToken))
            {
                throw new ArgumentException("Invalid effort syntax.");
            }
            else
            if (days != null || hours != null || minutes != null)
            {
                // Hours and minutes convert on the eight-hour workday, so "10h" alone is 1.25
                // days, or 600 minutes.
                return new Effort((days ?? 0) + (hours ?? 0) / Effort.WorkHoursPerDay + (minutes ?? 0) / (Effort.WorkMinutesPerDay));
            }
            // no units determined, default is days.
            else
                if (!string.IsNullOrEmpty(valToken))
            {
                return new Effort(float.Parse(valToken));
            }
            else
            {
                // Nothing numeric was read, for example when the text starts with an operator.
                throw new ArgumentException("Invalid effort syntax.");
            }


        }


        private void ReadToken()
        {

            // Collects one run of same-kind characters: digits with '.' or ',' form a value, '<',
            // '=' and '>' an operator, and any other non-space character a unit. A change of kind
            // or a space ends the token, so "1d4h" splits into "1", "d", "4", "h", and "<=" stays
            // one operator token.
            string tokenText = "";
            string scanText = remainder;
            char c;
            TokenType type = TokenType.None;

            while (scanText.Length > 0)
            {
                c = scanText.ToCharArray()[0];

                if (char.IsDigit(c) || c == '.' || c == ',')
                {
                    if (type != TokenType.None && type != TokenType.Value)
                    {
                        break;
                    }
                    type = TokenType.Value;
                }
                else
                if (c == '<' || c == '=' || c == '>')
                {
                    if (type != TokenType.None && type != TokenType.Operator)
                    {
                        break;
                    }
                    type = TokenType.Operator;
                }
                else
                if (char.IsWhiteSpace(c))
                {
                    if (type == TokenType.None)
                    {
                        scanText = scanText.Substring(1);
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    if (type != TokenType.None && type != TokenType.Unit)
                    {
                        break;
                    }
                    type = TokenType.Unit;
                }

                tokenText += c.ToString();
                scanText = scanText.Substring(1);
            }

            if (type == TokenType.None)
            {
                if (!(tokenText.Trim().Length > 0))
                {
                    tokenType = TokenType.End;
                }
                else
                {
                    throw new ArgumentException("Invalid effort syntax.");
                }
            }

            tokenType = type;
            token = tokenText.Trim();
            // Trimming the rest lets callers treat an empty remainder as the end of input, even
            // when only spaces were left.
            remainder = scanText.Trim();

        }





    }
}
