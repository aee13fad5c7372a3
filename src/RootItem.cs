/*
 * Acts as the top of an item tree and as a list of child StdItem2 items. Add, Insert and Remove
 * keep each child's Parent and Level in step with this node, then call the virtual UpdateStatus
 * hook, which does nothing here but lets subclasses react to changed children. The indexer setter,
 * Clear, CopyTo and enumeration work directly on the list and leave Parent, Level and status
 * untouched.
 */
namespace TreNotes {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    class RootItem : IItem, IList<StdItem2> {
        protected string name;

        protected List<StdItem2> SubItems;

        protected int level;

        public long ItemID {
            get;
            set;
        }

        /// <summary>
        /// Null is stored as an empty string, so reading Name never yields null.
        /// </summary>
        public string Name {
            get { return this.name; }
            set {
                if (value == null) {
                    this.name = String.Empty;
                } else {
                    this.name = value;
                }
            }
        }

        public bool SortAscending {
            get;
            set;
        }

        public SortType ChildrenSort {
            get;
            set;
        }

        public int IconIndex {
            get;
            set;
        }

        public IItem Parent {
            get;
            set;
        }

        public bool Expanded { get; set; }

        /// <summary>
        /// Setting a level pushes value + 1 to each direct child, e.g. setting 2 gives the children
        /// 3; how far it goes below that depends on the children's own Level setter.
        /// </summary>
        public int Level {
            get { return this.level; }
            set {
                this.level = value;
                // Update children levels
                SubItems.ForEach((item) => {
                    item.Level = value + 1;
                });
            }
        }

        public virtual void UpdateStatus() {

        }

        public void ForEach(Action<StdItem2> action) {
            this.SubItems.ForEach(action);
        }

        public void Sort(IComparer<StdItem2> SortComparer) {
            this.SubItems.Sort(SortComparer);
        }

        /// <summary>
        /// ItemID starts at 0, which is what GetFullUniquePath returns for a parentless root;
        /// children start in manual, ascending sort order.
        /// </summary>
        public RootItem() {
            this.ItemID = 0;
            this.IconIndex = 0;
            this.ChildrenSort = SortType.Manual;
            this.SortAscending = true;
            this.Parent = null;
            this.SubItems = new List<StdItem2>();
        }

        #region IList Members

        public int IndexOf(StdItem2 item) {
            return this.SubItems.IndexOf(item);
        }

        /// <summary>
        /// An index equal to Count appends. Parent and Level are set before the child joins the
        /// list, so UpdateStatus already sees it attached.
        /// </summary>
        public void Insert(int index, StdItem2 item) {
            if ((index < 0) || (index > this.SubItems.Count)) {
                throw new ArgumentOutOfRangeException();
            }
            item.Parent = this;
            item.Level = this.Level + 1;
            this.SubItems.Insert(index, item);
            // Now update the status
            this.UpdateStatus();
        }

        /// <summary>
        /// An invalid index throws from the list access before anything changes.
        /// </summary>
        public void RemoveAt(int index) {
            this.SubItems[index].Parent = null;
            this.SubItems.RemoveAt(index);
            // Now update the status
            this.UpdateStatus();
        }

        public StdItem2 this[int index] {
            get {
                return this.SubItems[index];
            }
            set {
                this.SubItems[index] = value;
            }
        }

        #endregion

        #region ICollection Members

        public void Add(StdItem2 item) {
            item.Parent = this;
            item.Level = this.Level + 1;
            this.SubItems.Add(item);
            // Now update the status
            this.UpdateStatus();
        }

        public void Clear() {
            this.SubItems.Clear();
        }

        public bool Contains(StdItem2 item) {
            return this.SubItems.Contains(item);
        }

        public void CopyTo(StdItem2[] array, int arrayIndex) {
            this.SubItems.CopyTo(array, arrayIndex);
        }

        public int Count {
            get { return this.SubItems.Count; }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        /// <summary>
        /// Parent is cleared and UpdateStatus runs even when the item was not in the list; the
        /// return value tells whether it was.
        /// </summary>
        public bool Remove(StdItem2 item) {
            item.Parent = null;
            bool result = this.SubItems.Remove(item);

            // Now update the status
            this.UpdateStatus();

            return result;
        }

        #endregion

        #region IEnumerable<StdItem2> Members

        public IEnumerator<StdItem2> GetEnumerator() {
            return this.SubItems.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.SubItems.GetEnumerator();
        }

        #endregion
    }
}
