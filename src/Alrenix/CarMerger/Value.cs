using System;

namespace Alrenix.CarMerger
{
    /// <summary>
    /// The game's number for money, prices and incomes: coreValue x 10^coreExponent, so it goes
    /// past double's range. The normal form keeps 1 <= |coreValue| < 10, or 0 with exponent 0, so a
    /// default Value is 0.
    /// </summary>
    [Serializable]
    public struct Value
    {
        #region Variables
        public double coreValue;
        public long coreExponent;

        // Exponents further apart than this leave the smaller number below double's precision.
        private const long MaxExponentGap = 17;
        // Floating error (the game's prices are floats) may put a shown number just under its true
        // digits (1.52 as 1.5199..., 793 as 792.99999), so it is floored a millionth above itself.
        private const double FloorTolerance = 1 + 1e-6;

        private static readonly string[] suffixes = { "", "K", "M", "B", "T" };
        #endregion

        #region Normal Form
        /// <summary>
        /// Brings any pair to the normal form.
        /// </summary>
        public void Regenerate()
        {
            if (double.IsNaN(coreValue) || double.IsInfinity(coreValue))
            {
                throw new ArithmeticException("A Value cannot hold " + coreValue);
            }
            if (coreValue == 0)
            {
                coreValue = 0;
                coreExponent = 0;
                return;
            }

            // Log10 may miss by one at exact powers of ten; the loops below settle it.
            long _shift = (long)Math.Floor(Math.Log10(Math.Abs(coreValue)));
            if (_shift > 0)
            {
                coreValue /= Math.Pow(10, _shift);
            }
            else if (_shift < 0)
            {
                // Below 1e-300 the power itself leaves double's range, so it goes in two steps.
                if (_shift < -300)
                {
                    coreValue *= 1e300;
                    coreExponent -= 300;
                    _shift += 300;
                }
                coreValue *= Math.Pow(10, -_shift);
            }
            coreExponent += _shift;

            while (Math.Abs(coreValue) >= 10)
            {
                coreValue /= 10;
                coreExponent++;
            }
            while (Math.Abs(coreValue) < 1)
            {
                coreValue *= 10;
                coreExponent--;
            }
        }

        private static Value Normal(Value _value)
        {
            _value.Regenerate();
            return _value;
        }

        private static Value ByCore(double _coreValue, long _coreExponent)
        {
            Value _result = new Value();
            _result.coreValue = _coreValue;
            _result.coreExponent = _coreExponent;
            _result.Regenerate();
            return _result;
        }
        #endregion

        #region Conversion
        public static implicit operator Value(double _number)
        {
            return ByCore(_number, 0);
        }

        /// <summary>
        /// The whole number, rounded down, at most long.MaxValue (and at least long.MinValue).
        /// </summary>
        public long ToLong()
        {
            Value _value = Normal(this);
            if (_value.coreExponent >= 19)
            {
                return _value.coreValue > 0 ? long.MaxValue : long.MinValue;
            }

            double _whole = Math.Floor(Math.Abs(_value.coreValue) * Math.Pow(10, _value.coreExponent));
            if (_whole >= long.MaxValue)
            {
                return _value.coreValue > 0 ? long.MaxValue : long.MinValue;
            }
            return _value.coreValue < 0 ? -(long)_whole : (long)_whole;
        }
        #endregion

        #region Arithmetic
        public static Value operator +(Value _a, Value _b)
        {
            _a = Normal(_a);
            _b = Normal(_b);
            if (_a.coreValue == 0)
            {
                return _b;
            }
            if (_b.coreValue == 0)
            {
                return _a;
            }

            // The sum is taken at the larger exponent; a number too far below it adds nothing.
            if (_a.coreExponent < _b.coreExponent)
            {
                Value _swap = _a;
                _a = _b;
                _b = _swap;
            }
            long _gap = _a.coreExponent - _b.coreExponent;
            if (_gap > MaxExponentGap)
            {
                return _a;
            }
            return ByCore(_a.coreValue + _b.coreValue / Math.Pow(10, _gap), _a.coreExponent);
        }

        public static Value operator -(Value _a, Value _b)
        {
            _b.coreValue = -_b.coreValue;
            return _a + _b;
        }

        public static Value operator *(Value _a, Value _b)
        {
            _a = Normal(_a);
            _b = Normal(_b);
            return ByCore(_a.coreValue * _b.coreValue, _a.coreExponent + _b.coreExponent);
        }

        public static Value operator /(Value _a, Value _b)
        {
            _a = Normal(_a);
            _b = Normal(_b);
            if (_b.coreValue == 0)
            {
                throw new DivideByZeroException("A Value divided by zero");
            }
            return ByCore(_a.coreValue / _b.coreValue, _a.coreExponent - _b.coreExponent);
        }
        #endregion

        #region Comparison
        /// <summary>
        /// -1, 0 or 1 as _a is less than, equal to or greater than _b.
        /// </summary>
        private static int Compare(Value _a, Value _b)
        {
            _a = Normal(_a);
            _b = Normal(_b);
            int _signA = Math.Sign(_a.coreValue);
            int _signB = Math.Sign(_b.coreValue);
            if (_signA != _signB)
            {
                return _signA < _signB ? -1 : 1;
            }
            if (_signA == 0)
            {
                return 0;
            }

            // Same sign: in normal form the larger exponent is the larger magnitude.
            int _magnitude = _a.coreExponent != _b.coreExponent
                ? _a.coreExponent.CompareTo(_b.coreExponent)
                : Math.Abs(_a.coreValue).CompareTo(Math.Abs(_b.coreValue));
            return _signA * _magnitude;
        }

        public static bool operator ==(Value _a, Value _b)
        {
            return Compare(_a, _b) == 0;
        }

        public static bool operator !=(Value _a, Value _b)
        {
            return Compare(_a, _b) != 0;
        }

        public static bool operator <(Value _a, Value _b)
        {
            return Compare(_a, _b) < 0;
        }

        public static bool operator >(Value _a, Value _b)
        {
            return Compare(_a, _b) > 0;
        }

        public static bool operator <=(Value _a, Value _b)
        {
            return Compare(_a, _b) <= 0;
        }

        public static bool operator >=(Value _a, Value _b)
        {
            return Compare(_a, _b) >= 0;
        }

        public override bool Equals(object _other)
        {
            return _other is Value && Compare(this, (Value)_other) == 0;
        }

        public override int GetHashCode()
        {
            Value _value = Normal(this);
            return _value.coreValue.GetHashCode() ^ _value.coreExponent.GetHashCode();
        }
        #endregion

        #region Display
        /// <summary>
        /// Under 1000 the whole number, rounded down ("196"); from 1000 on two decimals, rounded
        /// down, and a suffix for each thousand ("1.52K", "2.34M").
        /// </summary>
        public string ValueString
        {
            get { return Display(false); }
        }

        /// <summary>
        /// As ValueString, but under 1000 with up to two decimals ("12.5").
        /// </summary>
        public string ValueStringDecimal
        {
            get { return Display(true); }
        }

        public override string ToString()
        {
            return ValueString;
        }

        private string Display(bool _smallDecimals)
        {
            Value _value = Normal(this);
            string _sign = _value.coreValue < 0 ? "-" : string.Empty;
            double _core = Math.Abs(_value.coreValue);

            if (_value.coreExponent < 3)
            {
                double _number = _core * Math.Pow(10, _value.coreExponent);
                if (!_smallDecimals)
                {
                    return _sign + (long)Math.Floor(_number * FloorTolerance);
                }
                long _hundredths = (long)Math.Floor(_number * 100 * FloorTolerance);
                string _decimals = string.Empty;
                if (_hundredths % 100 != 0)
                {
                    _decimals = "." + (_hundredths % 10 == 0 ? (_hundredths % 100 / 10).ToString() : (_hundredths % 100).ToString("00"));
                }
                return _sign + _hundredths / 100 + _decimals;
            }

            // The thousands group: 1 is K, 2 is M, and so on.
            long _group = _value.coreExponent / 3;
            long _cents = (long)Math.Floor(_core * Math.Pow(10, _value.coreExponent % 3) * 100 * FloorTolerance);
            return _sign + _cents / 100 + "." + (_cents % 100).ToString("00") + Suffix(_group);
        }

        /// <summary>
        /// K, M, B, T, then two letters: aa, ab, ... az, ba, ...
        /// </summary>
        private static string Suffix(long _group)
        {
            if (_group < suffixes.Length)
            {
                return suffixes[_group];
            }

            long _index = _group - suffixes.Length;
            string _letters = string.Empty;
            do
            {
                _letters = (char)('a' + _index % 26) + _letters;
                _index /= 26;
            }
            while (_index > 0);
            return _letters.Length < 2 ? "a" + _letters : _letters;
        }
        #endregion
    }
}
