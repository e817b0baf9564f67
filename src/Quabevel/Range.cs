using System;

namespace Quabevel
{
    /// <summary>
    /// Stores a range
    /// </summary>
    /// <typeparam name="T">Type of objects contained in the range</typeparam>
    public struct Range<T>
    {
        /// <summary>
        /// Minimum boundary
        /// </summary>
        public T Min;

        /// <summary>
        /// Maximum boundary
        /// </summary>
        public T Max;

        /// <summary>
        /// Empty range
        /// </summary>
        public static Range<T> Empty;

        /// <summary>
        /// Creates a new Range<typeparamref name="T"/>
        /// </summary>
        /// <param name="min">Minimum boundary</param>
        /// <param name="max">Maximum boundary</param>
        public Range(T min, T max)
        {
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Creates a new Range<typeparamref name="T"/> where both Min and Max are equal
        /// to the given value.
        /// </summary>
        /// <param name="value">Value of both boundaries</param>
        public Range(T value)
        {
            this.Min = value;
            this.Max = value;
        }

        public override string ToString()
        {
            return String.Format("({0}, {1})", Min, Max);
        }

        public string ToString(string format)
        {
            // Doubled braces survive the first Format, so format "F2" yields "({0:F2}, {1:F2})",
            // which then formats both bounds.
            string pattern = String.Format("({{0:{0}}}, {{1:{0}}})", format);
            return String.Format(pattern, Min, Max);
        }
    }
}
