namespace NorreTo.Dictionary
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An entropy encoder that maps integral values to variable-length bit sequences using a symbol table. Each bit sequence is uniquely
    /// decodable back into the source integral values and no encoded sequence is the prefix of another.
    /// </summary>
    internal sealed class SymbolEncoding
    {
        /// <summary>
        /// The symbol table used to encode and decode values.
        /// </summary>
        private SymbolTable _symbolTable;

        /// <summary>
        /// Initializes a new instance of this type with the specified <see cref="SymbolTable"/>.
        /// </summary>
        internal SymbolEncoding(SymbolTable symbolTable)
        {
            if (symbolTable == null)
            {
                throw new ArgumentNullException(nameof(symbolTable));
            }

            _symbolTable = symbolTable;
        }

        /// <summary>
        /// Encodes the specified sequence of values and stores them in the provided <see cref="BitString"/>. If no values are
        /// provided, the bit string is cleared.
        /// </summary>
        /// <param name="symbols">The values to encode.</param>
        /// <param name="encoded">The bit string to encode into.</param>
        public void EncodeTo(IEnumerable<int> symbols, ref BitString encoded)
        {
            if (symbols != null)
            {
                // SymbolTable.Encode throws ArgumentException for any value that has no code in
                // the table.
                _symbolTable.Encode(symbols, encoded);
            }
            else
            {
                // A null sequence clears the buffer, so it encodes to zero bytes.
                encoded.Clear();
            }
        }

        /// <summary>
        /// Decodes the specified bit string into the sequence of values it represents.
        /// </summary>
        /// <param name="encoded">The encoded message.</param>
        public IEnumerable<int> Decode(BitString encoded)
        {
            return _symbolTable.Decode(encoded);
        }
    }
}
