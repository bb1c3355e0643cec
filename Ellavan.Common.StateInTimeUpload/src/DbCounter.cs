/*
 * Immutable pair of integers, a numerator and a denominator, fixed at construction and exposed
 * through read-only properties.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public class DbCounter
    {
        #region Fields

        private readonly int numerator;
        private readonly int denominator;

        #endregion

        #region Constructors

        /// <summary>
        /// Neither value is checked, so a zero or negative denominator is stored as given.
        /// </summary>
        public DbCounter(int numerator, int denominator)
        {
            this.numerator = numerator;
            this.denominator = denominator;
        }

        #endregion

        #region Public methods

        public int Numerator
        {
            get
            {
                return this.numerator;
            }
        }

        public int Denominator
        {
            get
            {
                return this.denominator;
            }
        }

        #endregion
    }
}
