namespace Amlib.Data
{
    /// <summary>
    /// The value a column is compared with when a business object loads its rows
    /// </summary>
    public class WhereParameter
    {
        /// <summary>
        /// This is 0 until set.
        /// </summary>
        int value;

        public int Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}
