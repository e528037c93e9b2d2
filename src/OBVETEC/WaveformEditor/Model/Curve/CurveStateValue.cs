/*
 * Holds a named numeric state with its own Guid, and compares two states by exact name and by
 * value within a small tolerance, without looking at Id.
 */
using System;

namespace Vector.OBVETEC.WaveformEditor.Model.Curve
{
    public class CurveStateValue
    {
        public CurveStateValue()
        {
            Id = Guid.NewGuid();
        }

        public string Name { get; set; }
        public double Value { get; set; }
        public Guid Id { get; set; }

        public bool IsEqual(CurveStateValue other)
        {
            if (other == null)
                return false;

            if (String.Equals(this.Name, other.Name, StringComparison.Ordinal) == false) // default behavior indicates ordinal, but this way it is clear
                return false;

            // Values count as equal only when less than 5e-15 apart, e.g. 1.0 and 1.0 + 1e-16
            // match but 1.0 and 1.00001 do not.
            if (Math.Abs(this.Value - other.Value) >= 0.000000000000005)
                return false;

            return true;
        }
    }
}
