using System.Windows.Forms;

namespace TreNotes
{
    /// <summary>
    /// A category, which collects items by a name.
    /// </summary>
    class ItemCategory : System.IComparable<ItemCategory>, System.ICloneable
    {
        #region properties

        /// <summary>
        /// A null category.
        /// </summary>
        public static readonly ItemCategory NoCategory =
            new ItemCategory(0, TreNotesFileConv.Properties.Resources.NoCate);

        /// <summary>
        /// Gets or sets the category ID.
        /// </summary>
        /// <value>The category ID.</value>
        public long CategoryID { get; set; }

        /// <summary>
        /// Gets or sets the category string.
        /// </summary>
        /// <value>The category.</value>
        public string Name { get; set; }

        #endregion

        #region construction

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public ItemCategory()
        {
            // The ID -1 differs from NoCategory's 0.
            CategoryID = -1;
        }

        /// <summary>
        /// Initializes this instance with the specified category.
        /// </summary>
        /// <param name="category">The category.</param>
        public ItemCategory(string category)
        {
            // CategoryID stays at 0 here, the same ID NoCategory uses, while the parameterless
            // constructor uses -1.
            Name = category;
        }

        /// <summary>
        /// Initializes this instance with the specified category.
        /// </summary>
        /// <param name="id">The category's ID.</param>
        /// <param name="category">The category.</param>
        public ItemCategory(long id, string category)
        {
            CategoryID = id;
            Name = category;
        }

        #endregion

        #region IComparable<ItemCategory> Members

        /// <summary>
        /// Compares to other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public int CompareTo(ItemCategory other)
        {
            // The comparison is culture-sensitive on Name. This instance's Name must not be null.
            return Name.CompareTo(other.Name);
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // A shallow copy is enough, because the fields are a long and a string.
            return MemberwiseClone();
        }

        #endregion

        #region misc

        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
