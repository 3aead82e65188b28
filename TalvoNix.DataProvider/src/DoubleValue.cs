/*
 * A concrete name for Value<double>; new DoubleValue(2.5) converts implicitly to the double 2.5.
 */
namespace TalvoNix.DataProvider
{
    public class DoubleValue : Value<double>
    {
        public DoubleValue() : base() { }
        public DoubleValue(double v) : base(v) { }
    }
}
