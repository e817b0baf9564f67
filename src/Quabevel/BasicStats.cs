namespace Quabevel
{
    /// <summary>
    /// Mean and population standard deviation of a set of values.
    /// </summary>
    public class BasicStats
    {
        public double Mean;

        public double StandardDeviation;
    }
}
