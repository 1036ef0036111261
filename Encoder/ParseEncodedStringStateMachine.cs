/*
 * Decodes a zero-terminated character stream into a string, one character per Process call, using
 * a transition table indexed by input class and current state. A RawValueSymbol marker switches to
 * copying the following characters into Result. A DictValueSymbol marker switches to collecting a
 * key, which is replaced by its value from the attribute-values dictionary when the next marker or
 * the terminator arrives. A '\0' in either mode ends parsing and sets IsCompleted, after which
 * input is ignored. Any input with no table entry for the current state throws, such as a plain
 * character or '\0' before the first marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text;

namespace Encoder
{
    public enum ParseStringItemsEnum
    {
        RawValue,
        DictValue,
        AnySymbol,
        ZeroTerminate
    }

    public class ParseStateItem
    {
        public Action<char> Process { get; private set; }
        public int NextState { get; private set; }

        public ParseStateItem( int nextState, Action<char> process )
        {
            NextState = nextState;
            Process = process;
        }
    }

    public class ParseEncodedStringStateMachine : IDisposable
    {
        Dictionary<string, string> _attValuesDictionary;
        /// <summary>
        /// Indexed as [input row, current state]: rows come from _rowNumbers, and columns are
        /// states 0 start, 1 raw copy, 2 dictionary key and 3 done; a null cell is a transition
        /// that is not allowed.
        /// </summary>
        private ParseStateItem[,] _states;
        private Dictionary<ParseStringItemsEnum, int> _rowNumbers = new Dictionary<ParseStringItemsEnum, int>{
            {ParseStringItemsEnum.RawValue, 0},
            {ParseStringItemsEnum.DictValue, 1},
            {ParseStringItemsEnum.AnySymbol, 2},
            { ParseStringItemsEnum.ZeroTerminate, 3}

        };

        private Dictionary<char,ElementTypeEnum> _elementTypeDictionary;

        public string Result { get; private set; }
        public bool IsCompleted { get; private set; }
        private int _currState;


        /// <summary>
        /// Characters of the dictionary key being read while in state 2.
        /// </summary>
        private string _storage = "";

        public ParseEncodedStringStateMachine( Dictionary<char, ElementTypeEnum> elementTypeDictionary, Dictionary<string, string> attValuesDictionary )
        {
            Result = "";
            IsCompleted = false;

            _currState = 0;

            _elementTypeDictionary = elementTypeDictionary;
            _attValuesDictionary = attValuesDictionary;

            // With markers R and D, the input R a D k \0 goes from state 0 to 1 doing nothing,
            // appends a while staying in 1, moves to 2 on D, stores k in _storage, and on \0
            // appends the value of key "k" and ends in state 3.
            _states = new ParseStateItem[4, 4];
            _states[0, 0] = new ParseStateItem(1, out_a);
            _states[1, 0] = new ParseStateItem(2, out_b);
            _states[1, 1] = new ParseStateItem(2, out_e);
            _states[2, 1] = new ParseStateItem(1, out_c);
            _states[3, 1] = new ParseStateItem(3, out_d);

            _states[0, 2] = new ParseStateItem(1, out_g);
            _states[1, 2] = new ParseStateItem(2, out_g);
            _states[2, 2] = new ParseStateItem(2, out_f);
            _states[3, 2] = new ParseStateItem(3, out_h);
        }

        public void Process(char symbol)
        {
            if (IsCompleted)
                return;

            var rowIndex = getRowIndex(symbol);
            var item = _states[rowIndex, _currState];
            if (item == null)
            {
                // The message reports, in hex, the first byte of the symbol in the encoding that
                // EncodeHelper returns.
                byte symbolCode = EncodeHelper.GetEncoding().GetBytes(new[] { symbol }).First();

                throw new InvalidOperationException(string.Format("Для состояния {0} и входного символа с ASCII-кодом {1:x2} не определен объект обработки данных", _currState, symbolCode));
            }

            item.Process.Invoke(symbol);

            _currState = item.NextState;
            // State 3 has no transitions of its own; IsCompleted makes later calls return early
            // instead of indexing its column.
            if (_currState == 3)
                IsCompleted = true;
        }

        /// <summary>
        /// Возвращает индекс строки в таблице состояний и функций обработки, соответствующий переданному аргументу.
        /// </summary>
        /// <param name="symbol">Входной символ</param>
        /// <returns>Индекс строки</returns>
        private int getRowIndex(char symbol)
        {
            var result = ParseStringItemsEnum.RawValue;
            // The terminator is tested before the dictionary, so '\0' is always ZeroTerminate; a
            // dictionary symbol of any type other than the two value markers throws.
            if (symbol == '\0')
                result = ParseStringItemsEnum.ZeroTerminate;
            else if (_elementTypeDictionary.ContainsKey(symbol))
            {
                var type = _elementTypeDictionary[symbol];
                switch (type)
                {
                    case ElementTypeEnum.RawValueSymbol:
                        result = ParseStringItemsEnum.RawValue;
                        break;
                    case ElementTypeEnum.DictValueSymbol:
                        result = ParseStringItemsEnum.DictValue;
                        break;
                    default:
                        throw new InvalidOperationException("неожиданный символ в потоке данных");
                }
            }
            else
                result = ParseStringItemsEnum.AnySymbol;

            return _rowNumbers[result];
        }

        #region функции обработки (output functions)
        private void out_a(char symbol)
        {
        }

        private void out_b(char symbol)
        {
        }

        private void out_c(char symbol)
        {
            Result += symbol;
        }

        private void out_d(char symbol)
        {
            //do nothing with zero-terminating char
        }

        private void out_e(char symbol)
        {
        }

        private void out_f(char symbol)
        {
            _storage += symbol;
        }

        private void out_g(char symbol)
        {
            // The dictionary indexer throws KeyNotFoundException when the collected key is absent;
            // clearing _storage lets the next key start fresh.
            Result += _attValuesDictionary[_storage];
            _storage = "";
        }

        private void out_h(char symbol)
        {
            out_g(symbol);
        }
        #endregion

        public void Dispose()
        {
            // Releases every transition item and then the table itself, so the instance has no
            // table left to parse with.
            for (int rowIdx = 0; rowIdx <= _states.GetUpperBound(0); rowIdx++)
            {
                for (int colIdx = 0; colIdx <= _states.GetUpperBound(1); colIdx++)
                {
                    _states[rowIdx, colIdx] = null;
                }
            }
            _states = null;
        }
    }
}
