/*
 * Holds preset attribute values for new items, plus its own template ID and template name.
 * Templates order by that template name, and cloning gives a copy whose category and tag list can
 * be changed without touching the source.
 */
namespace TreNotes {
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    class ItemTemplate : IComparable<ItemTemplate>, ICloneable {
        public long TemplateID { get; set; }

        public string TemplateName { get; set; }

        public string Name { get; set; }

        public int Priority { get; set; }

        public int IconIndex { get; set; }

        public Color TextColour { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public bool ShowIcon { get; set; }

        public StatusDisplayType StatusType { get; set; }

        public bool AutoUpdate { get; set; }

        public int Progress { get; set; }

        public DateTime? TaskDate { get; set; }

        public string TaskDuration { get; set; }

        public int? DurationType { get; set; }

        public DateTime? ReminderDate { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime? CompletedTime { get; set; }

        public string Note { get; set; }

        public ItemCategory Category { get; set; }

        public List<ItemTag> Tags { get; private set; }

        /// <summary>
        /// Priority 10, the default icon and colour, and a checkbox status are the starting values;
        /// TemplateID starts at -1 and CreatedTime at construction time.
        /// </summary>
        public ItemTemplate() {
            this.TemplateID = -1;
            this.CreatedTime = DateTime.Now;
            this.ShowIcon = true;
            this.Priority = 10;
            this.IconIndex = ItemIcons.DefaultIcon;
            this.Name = String.Empty;
            this.TextColour = StdColours.DefaultColour;
            this.StatusType = StatusDisplayType.CheckBox;
            this.Tags = new List<ItemTag>();
            this.Category = null;
        }

        public int CompareTo(ItemTemplate other) {
            return this.TemplateName.CompareTo(other.TemplateName);
        }

        public object Clone() {
            // MemberwiseClone copies TemplateID and every value field as they are; only Category
            // and Tags are then replaced.
            ItemTemplate Cloned = (ItemTemplate)this.MemberwiseClone();

            if (this.Category != null) {
                Cloned.Category = (ItemCategory)this.Category.Clone();
            }

            // A fresh list keeps tags added to or removed from the clone out of this template,
            // though both lists hold the same ItemTag objects.
            Cloned.Tags = new List<ItemTag>();
            Cloned.Tags.AddRange(this.Tags);

            return Cloned;
        }

    }
}
