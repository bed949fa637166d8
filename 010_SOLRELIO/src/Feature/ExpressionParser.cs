using System;
using System.Collections.Generic;
using System.Text;

namespace DPI.Feature
{
    /// <summary>
    /// Parses a feature expression as written in EnableIf/VisibleIf/IncludeIf rules: feature names
    /// joined by "&amp;&amp;" (or "&amp;", "and"), "||" (or "|", "or"), negated by "!" (or "not"),
    /// grouped by parentheses; "true"/"false" are constants. Example: "IsHARTDevice &amp;&amp; !Is8XX".
    /// </summary>
    public class ExpressionParser
    {
        private readonly List<string> _FeatureList = new List<string>();
        private readonly List<string> _Tokens = new List<string>();
        private readonly Node _Root;
        private int _Position;

        /// <summary>
        /// Parses the expression; a malformed one throws FormatException.
        /// </summary>
        public ExpressionParser(string expression)
        {
            // Null is treated as an empty string and so also throws FormatException below.
            Expression = expression ?? string.Empty;
            Tokenize(Expression);
            if (_Tokens.Count == 0)
                throw new FormatException("Empty feature expression");

            _Position = 0;
            // Precedence from low to high is ||, &&, !, so "a || b && !c" parses as a || (b &&
            // (!c)).
            _Root = ParseOr();
            // A leftover token means the expression was not fully consumed: "a b" stops after a
            // and throws at b.
            if (_Position != _Tokens.Count)
                throw new FormatException(string.Format("Unexpected '{0}' in feature expression '{1}'", _Tokens[_Position], Expression));
        }

        public string Expression { get; private set; }

        /// <summary>
        /// The feature names the expression refers to, each once, in order of appearance.
        /// </summary>
        public List<string> FeatureList
        {
            get { return _FeatureList; }
        }

        /// <summary>
        /// Evaluates the expression, asking isFeatureEnabled for each feature it needs
        /// ("&amp;&amp;" and "||" stop as soon as the outcome is known).
        /// </summary>
        public bool Evaluate(Func<string, bool> isFeatureEnabled)
        {
            return _Root.Evaluate(isFeatureEnabled);
        }

        #region Tokenizer

        private static bool IsNameChar(char c)
        {
            // Digits and dots are name characters, so "1.2" and "Dev.IsX" are single names, and a
            // name may start with a digit.
            return char.IsLetterOrDigit(c) || c == '_' || c == '.';
        }

        private void Tokenize(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '(' || c == ')' || c == '!')
                {
                    _Tokens.Add(c.ToString());
                    i++;
                }
                else if (c == '&' || c == '|')
                {
                    // "&&" and "&" (likewise "||" and "|") mean the same.
                    int length = (i + 1 < text.Length && text[i + 1] == c) ? 2 : 1;
                    _Tokens.Add(c == '&' ? "&&" : "||");
                    // At most two characters are consumed, so "&&&" becomes two "&&" tokens, which
                    // the parser then rejects.
                    i += length;
                }
                else if (IsNameChar(c))
                {
                    StringBuilder name = new StringBuilder();
                    while (i < text.Length && IsNameChar(text[i]))
                    {
                        name.Append(text[i]);
                        i++;
                    }
                    string word = name.ToString();
                    // Keywords are matched in any case ("AND", "Not"), so no feature can be called
                    // and, or, or not. Other names keep their case.
                    switch (word.ToLowerInvariant())
                    {
                        case "and":
                            _Tokens.Add("&&");
                            break;
                        case "or":
                            _Tokens.Add("||");
                            break;
                        case "not":
                            _Tokens.Add("!");
                            break;
                        default:
                            _Tokens.Add(word);
                            break;
                    }
                }
                else
                {
                    // Any other character, such as '=' or '-', rejects the whole expression.
                    throw new FormatException(string.Format("Unexpected character '{0}' in feature expression '{1}'", c, text));
                }
            }
        }

        #endregion

        #region Parser

        private string Peek()
        {
            // Null marks the end of the tokens. Every parse step tests for it instead of indexing
            // past the end.
            return _Position < _Tokens.Count ? _Tokens[_Position] : null;
        }

        private Node ParseOr()
        {
            Node left = ParseAnd();
            // Loops left to right, so "a || b || c" builds (a || b) || c.
            while (Peek() == "||")
            {
                _Position++;
                left = new OrNode(left, ParseAnd());
            }
            return left;
        }

        private Node ParseAnd()
        {
            Node left = ParseNot();
            while (Peek() == "&&")
            {
                _Position++;
                left = new AndNode(left, ParseNot());
            }
            return left;
        }

        private Node ParseNot()
        {
            if (Peek() == "!")
            {
                _Position++;
                // Recursive, so repeated negation works: "!!a" evaluates to a.
                return new NotNode(ParseNot());
            }
            return ParsePrimary();
        }

        private Node ParsePrimary()
        {
            string token = Peek();
            if (token == null)
                throw new FormatException(string.Format("Feature expression '{0}' ends too early", Expression));

            _Position++;
            if (token == "(")
            {
                Node inner = ParseOr();
                // Catches unclosed groups such as "(a && b".
                if (Peek() != ")")
                    throw new FormatException(string.Format("Missing ')' in feature expression '{0}'", Expression));
                _Position++;
                return inner;
            }

            // An operator or ')' in operand position is rejected here, e.g. "a && || b" or "()".
            if (token == ")" || token == "&&" || token == "||")
                throw new FormatException(string.Format("Unexpected '{0}' in feature expression '{1}'", token, Expression));

            // "true" and "false" in any case are constants. They never reach isFeatureEnabled or
            // FeatureList.
            if (string.Equals(token, "true", StringComparison.OrdinalIgnoreCase))
                return new ConstantNode(true);
            if (string.Equals(token, "false", StringComparison.OrdinalIgnoreCase))
                return new ConstantNode(false);

            // Contains is case-sensitive, so "IsX" and "isx" are listed as two features.
            if (!_FeatureList.Contains(token))
                _FeatureList.Add(token);
            return new FeatureNode(token);
        }

        #endregion

        #region Nodes

        private abstract class Node
        {
            public abstract bool Evaluate(Func<string, bool> isFeatureEnabled);
        }

        private class ConstantNode : Node
        {
            private readonly bool _Value;

            public ConstantNode(bool value)
            {
                _Value = value;
            }

            public override bool Evaluate(Func<string, bool> isFeatureEnabled)
            {
                return _Value;
            }
        }

        private class FeatureNode : Node
        {
            private readonly string _Name;

            public FeatureNode(string name)
            {
                _Name = name;
            }

            public override bool Evaluate(Func<string, bool> isFeatureEnabled)
            {
                // Asked on every evaluation. The parser caches no answers.
                return isFeatureEnabled(_Name);
            }
        }

        private class NotNode : Node
        {
            private readonly Node _Operand;

            public NotNode(Node operand)
            {
                _Operand = operand;
            }

            public override bool Evaluate(Func<string, bool> isFeatureEnabled)
            {
                return !_Operand.Evaluate(isFeatureEnabled);
            }
        }

        private class AndNode : Node
        {
            private readonly Node _Left;
            private readonly Node _Right;

            public AndNode(Node left, Node right)
            {
                _Left = left;
                _Right = right;
            }

            public override bool Evaluate(Func<string, bool> isFeatureEnabled)
            {
                // The right side is skipped when the left is false, so its features may never be
                // queried.
                return _Left.Evaluate(isFeatureEnabled) && _Right.Evaluate(isFeatureEnabled);
            }
        }

        private class OrNode : Node
        {
            private readonly Node _Left;
            private readonly Node _Right;

            public OrNode(Node left, Node right)
            {
                _Left = left;
                _Right = right;
            }

            public override bool Evaluate(Func<string, bool> isFeatureEnabled)
            {
                // The right side is skipped when the left is true.
                return _Left.Evaluate(isFeatureEnabled) || _Right.Evaluate(isFeatureEnabled);
            }
        }

        #endregion
    }
}
