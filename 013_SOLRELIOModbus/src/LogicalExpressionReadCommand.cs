using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SOLRELIO.Common;
using SOLRELIO.Data;
using DPI;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Base of read commands whose values come from logical expressions over register bits
    /// (ExpressionDefinition): operands Register[bit] (bit 0 = least significant bit of the
    /// register value) or the name of a coil/input item (or of a register: true when non-zero);
    /// operators !, &amp;&amp;, || and parentheses.
    /// </summary>
    public class LogicalExpressionReadCommand : ReadCommand
    {
        public LogicalExpressionReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Adds the raw items the expression refers to (each once) to the read parameters.
        /// </summary>
        /// <exception cref="ConfigurationException">An operand is not a configured data item, or the
        /// expression is malformed.</exception>
        protected void ParseExprnAndAddModbusItem(ExpressionDefinition expression)
        {
            // With no operand callback, this pass only parses and collects names. A malformed
            // expression throws from here. The literals true and false are not collected.
            foreach (string name in new Parser(GetText(expression), null).Operands())
            {
                ModbusItem item = new ModbusItem(_DataSource.ModbusConfiguration.GetDataItemDefinition(name));
                // Compared by Tag, so an item referred to by several expressions of the command is
                // read once.
                if (_ReadCommandParameters.Find(p => p.Tag == item.Tag) == null)
                {
                    _ReadCommandParameters.Add(item);
                }
            }
        }

        /// <summary>
        /// Evaluates the expression on the raw results: Value true/false and Good, or Bad with no
        /// value when an operand was not read.
        /// </summary>
        protected ItemValueResult RunExpression(ExpressionDefinition expression)
        {
            // DateTime.Now stamps local time, also on a failed evaluation.
            ItemValueResult result = new ItemValueResult { Timestamp = DateTime.Now, TimestampSpecified = true };
            try
            {
                result.Value = new Parser(GetText(expression), GetOperand).Evaluate();
                result.StatusCode = StatusCode.Good;
            }
            catch (ConfigurationException e)
            {
                // Only ConfigurationException becomes a result: parse errors and unread operands
                // (BadDeviceReadError) become the item's status. Other exceptions propagate.
                Log.Error("LogicalExpressionReadCommand::RunExpression: " + GetText(expression), e);
                result.Value = null;
                result.StatusCode = e.StatusCode;
            }
            return result;
        }

        private static string GetText(ExpressionDefinition expression)
        {
            // Whitespace-only text passes this check and then fails in the parser with "operand
            // expected".
            if (expression == null || string.IsNullOrEmpty(expression.Value))
            {
                throw new ConfigurationException(StatusCode.BadConfigurationError, "Empty logical expression");
            }
            return expression.Value;
        }

        /// <summary>
        /// The value of an operand from the raw results.
        /// </summary>
        private bool GetOperand(string name, int bit)
        {
            int index = _modbusItemResultCollection.IndexOf(name);
            ModbusItemValueResult raw = index >= 0 ? _modbusItemResultCollection[index] : null;
            byte[] data = raw == null ? null : raw.Value as byte[];
            // A missing, empty or non-Good raw result makes the whole expression Bad, whatever the
            // other operands are.
            if (data == null || data.Length == 0 || !StatusCode.IsGood(raw.StatusCode))
            {
                throw new ConfigurationException(StatusCode.BadDeviceReadError, name + " was not read");
            }
            // A bit number on a coil or input item is ignored; only the first byte counts.
            if (raw.Tag.LocationType == LocationType.Coil || raw.Tag.LocationType == LocationType.InputBit)
            {
                return data[0] != 0;
            }
            if (bit < 0)
            {
                // A register named without [n] is true when any byte is non-zero.
                return Array.Exists(data, b => b != 0);
            }
            // Bytes are most significant first, so bit 0 is the lowest bit of the last byte. With
            // data 12 34, bit 4 reads 0x34 (true) and bit 9 reads 0x12 (true). Bit 16 is past the
            // data and gives false instead of an error.
            int byteIndex = data.Length - 1 - bit / 8;
            return byteIndex >= 0 && (data[byteIndex] & (1 << (bit % 8))) != 0;
        }

        /// <summary>
        /// Recursive-descent parser/evaluator of the expression text.
        /// </summary>
        private class Parser
        {
            private readonly string _Text;
            private readonly Func<string, int, bool> _Operand;
            private readonly List<string> _Operands = new List<string>();
            private int _Position;

            public Parser(string text, Func<string, int, bool> operand)
            {
                _Text = text;
                _Operand = operand;
            }

            public List<string> Operands()
            {
                Evaluate();
                return _Operands;
            }

            public bool Evaluate()
            {
                _Position = 0;
                bool value = Or();
                SkipBlanks();
                // Trailing text is rejected here. For example, the single '&' in "a & b" stops
                // parsing, because Take only matches the full "&&".
                if (_Position < _Text.Length)
                {
                    throw Error("unexpected '" + _Text[_Position] + "'");
                }
                return value;
            }

            private bool Or()
            {
                bool value = And();
                while (Take("||"))
                {
                    // The right side is always evaluated before combining, never short-circuited.
                    // Its text must be consumed and its names recorded even when the left side
                    // already decides the result.
                    bool right = And();
                    value = value || right;
                }
                return value;
            }

            private bool And()
            {
                bool value = Not();
                while (Take("&&"))
                {
                    // Evaluated unconditionally for the same reason as in Or.
                    bool right = Not();
                    value = value && right;
                }
                return value;
            }

            /// <summary>
            /// Precedence is ! over &amp;&amp; over ||, so "!a &amp;&amp; b || c" groups as ((!a)
            /// &amp;&amp; b) || c.
            /// </summary>
            private bool Not()
            {
                if (Take("!"))
                {
                    return !Not();
                }
                if (Take("("))
                {
                    bool value = Or();
                    if (!Take(")"))
                    {
                        throw Error("')' expected");
                    }
                    return value;
                }
                return Operand();
            }

            private bool Operand()
            {
                SkipBlanks();
                StringBuilder name = new StringBuilder();
                // Names may hold letters, digits, '_' and '.', and may start with a digit.
                while (_Position < _Text.Length && (char.IsLetterOrDigit(_Text[_Position]) || _Text[_Position] == '_' || _Text[_Position] == '.'))
                {
                    name.Append(_Text[_Position++]);
                }
                if (name.Length == 0)
                {
                    throw Error("operand expected");
                }
                int bit = -1;
                if (Take("["))
                {
                    int start = _Position;
                    while (_Position < _Text.Length && char.IsDigit(_Text[_Position]))
                    {
                        _Position++;
                    }
                    // NumberStyles.None allows no sign or blanks. A bit number too large for int
                    // fails TryParse and is reported like a missing one.
                    if (start == _Position || !int.TryParse(_Text.Substring(start, _Position - start), NumberStyles.None, CultureInfo.InvariantCulture, out bit) || !Take("]"))
                    {
                        throw Error("bit number expected");
                    }
                }
                string text = name.ToString();
                // The literals are case-sensitive ("True" is an operand name), and a bit number
                // after them is ignored.
                if (text == "true" || text == "false")
                {
                    return text == "true";
                }
                // A name is recorded once even when used with several bit numbers, as in "R[0] ||
                // R[1]".
                if (!_Operands.Contains(text))
                {
                    _Operands.Add(text);
                }
                // With no callback, every operand counts as true.
                return _Operand == null || _Operand(text, bit);
            }

            private bool Take(string token)
            {
                SkipBlanks();
                // Near the end of the text, fewer than token.Length characters remain, and the
                // comparison reports a mismatch instead of reading past the end.
                if (string.CompareOrdinal(_Text, _Position, token, 0, token.Length) == 0)
                {
                    _Position += token.Length;
                    return true;
                }
                return false;
            }

            private void SkipBlanks()
            {
                while (_Position < _Text.Length && char.IsWhiteSpace(_Text[_Position]))
                {
                    _Position++;
                }
            }

            private ConfigurationException Error(string message)
            {
                // The position is the zero-based character offset where parsing stopped.
                return new ConfigurationException(StatusCode.BadConfigurationError,
                    string.Format("Logical expression \"{0}\" at {1}: {2}", _Text, _Position, message));
            }
        }
    }
}
