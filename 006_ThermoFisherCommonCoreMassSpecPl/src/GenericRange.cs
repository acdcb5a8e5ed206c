using System;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A generic range that works to test if a value is within the range, and provides properties to get the 
    /// lower and higher end of the range.
    /// </summary>
    /// <remarks>This class is different from other Range classes in Common.NET because it can host any type T</remarks>
    /// <typeparam name="T">The type of object that this range will host. Some constructors may need to use a custom class
    /// (that inherits from the type T to provide a clean way to use the range. For example the DoubleRange class has a simple 
    /// constructor and is used to specify a range of doubles.</typeparam>
    public class GenericRange<T>
    {
        T m_low;
        T m_high;

        /// <summary>
        /// Gets or sets the low value of the range.
        /// </summary>
        public T Low
        {
            get
            {
                return m_low;
            }
            set
            {
                m_low = value;
            }
        }

        /// <summary>
        /// Gets or sets the high value of the range.
        /// </summary>
        public T High
        {
            get
            {
                return m_high;
            }
            set
            {
                m_high = value;
            }
        }

        /// <summary>
        /// Constructs a new GenericRange class.
        /// </summary>
        /// <param name="low">Low value of the range.</param>
        /// <param name="high">High value of the range.</param>
        public GenericRange(T low, T high)
        {
            m_low = low;
            m_high = high;
        }
    }
}
