namespace Vector.OBVETEC.WaveformEditor.Model.Segments
{
    #region using
    using System;
    using System.Globalization;
    #endregion

    /// <summary>
    /// Holds string representation of numeric values
    /// To detect invalid input
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2002:DoNotLockOnObjectsWithWeakIdentity", MessageId = "oldValue")]
    public sealed class ValueWrapper
    {
        /// <summary>
        /// The string value
        /// </summary>
        private string mStringValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueWrapper"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="oldValue">The old value.</param>
        public ValueWrapper(string value, ValueWrapper oldValue = null)
        {
            // Parsed values are first taken from the old wrapper, so a string that fails to parse
            // keeps the last valid number while its Valid flag turns false.
            if (oldValue != null)
            {
                this.DoubleValue = oldValue.DoubleValue;
                this.IntegerValue = oldValue.IntegerValue;
                this.mStringValue = oldValue.StringValue;
                this.ValidDouble = oldValue.ValidDouble;
                this.ValidInteger = oldValue.ValidInteger;
            }

            // A null input is stored as an empty string, which parses as neither double nor
            // integer.
            this.StringValue = value ?? string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueWrapper"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="oldValue">The old value.</param>
        public ValueWrapper(double value, ValueWrapper oldValue = null)
            : this(value.ToString("0.#################", CultureInfo.InvariantCulture), oldValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueWrapper"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="oldValue">The old value.</param>
        public ValueWrapper(int value, ValueWrapper oldValue = null)
            : this(value.ToString(CultureInfo.InvariantCulture), oldValue)
        {
        }

        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        /// <value>
        /// The string value.
        /// </value>
        public string StringValue
        {
            get
            {
                return this.mStringValue;
            }

            private set
            {
                // Commas become dots so both decimal separators parse under the invariant culture,
                // e.g. "1,5" is read as 1.5.
                string newValue = value.Replace(",", ".");

                // When the text is unchanged the earlier parse results stay as they are.
                if (newValue.Equals(this.mStringValue, StringComparison.Ordinal))
                {
                    return;
                }

                this.mStringValue = newValue;

                double doubleValue;
                // Infinity parses as valid here; only NaN is rejected.
                if (this.ValidDouble = double.TryParse(newValue, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                {
                    // parsing succeeded, but might represent inf or NaN
                    if (double.IsNaN(doubleValue))
                    {
                        this.ValidDouble = false;
                    }
                    else
                    {
                        this.DoubleValue = doubleValue;
                    }
                }

                int intValue;
                // Integer parsing uses the invariant culture and the integer style, so "1.5" or
                // "1e3" are valid doubles but not valid integers.
                if (this.ValidInteger = int.TryParse(newValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
                {
                    this.IntegerValue = intValue;
                }
            }
        }

        /// <summary>
        /// Gets or sets the integer value.
        /// </summary>
        /// <value>
        /// The integer value.
        /// </value>
        public int IntegerValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether [valid integer (at least at last parse time)].
        /// </summary>
        /// <value>
        /// <c>true</c> if [valid integer]; otherwise, <c>false</c>.
        /// </value>
        public bool ValidInteger
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the double value.
        /// </summary>
        /// <value>
        /// The double value.
        /// </value>
        public double DoubleValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether [valid double (at least at last parse time)].
        /// </summary>
        /// <value>
        /// <c>true</c> if [valid double]; otherwise, <c>false</c>.
        /// </value>
        public bool ValidDouble
        {
            get;
            private set;
        }

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="ValueWrapper"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ValueWrapper other)
        {
            if (other == null)
            {
                return false;
            }

            return string.Equals(this.StringValue, other.StringValue, StringComparison.InvariantCulture);
        }
    }
}
