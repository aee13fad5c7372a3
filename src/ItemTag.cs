namespace TreNotes {
    using System;

    /// <summary>
    /// A tag name with an optional database ID, where -1 means the tag has not yet been stored.
    /// </summary>
    class ItemTag : IComparable<ItemTag>, ICloneable {
        public long TagID { get; set; }

        public string Name { get; set; }

        public ItemTag() {
            TagID = -1;
        }

        public ItemTag(string TagName) {
            TagID = -1;
            Name = TagName;
        }

        public ItemTag(long id, string TagName) {
            TagID = id;
            Name = TagName;
        }

        public int CompareTo(ItemTag other) {
            // Throws if this tag's name is null.
            return this.Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Overrides ToString() to properly support ItemTag display
        /// </summary>
        /// <returns>The item tag, as a string</returns>
        public override string ToString() {
            return this.Name;
        }

        public object Clone() {
            // A shallow copy is enough because both fields are value types or immutable strings.
            return this.MemberwiseClone();
        }

        // The fixed ItemTag indicating no tag is required
        public static readonly ItemTag NoTag = new ItemTag(0, TreNotesFileConv.Properties.Resources.NoTag);
    }
}
