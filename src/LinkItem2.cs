/*
 * Represents one link attached to an item, with its kind, target text and optional linked item ID.
 * It is built from plain values, by guessing the kind from the link text, or from a SQLite row.
 */
namespace TreNotes
{
    using System;
    using System.Text;
    using System.Data.SQLite;
    using DordeLin.Extensions;

    class LinkItem2 : ICloneable {
        public long LinkID { get; set; }

        public string Name { get; set; }

        public string Link { get; set; }

        public long? LinkedItemID { get; set; }

        public LinkType Type { get; set; }

        public string OriginalFilename { get; set; }

        public LinkItem2() {
            this.Type = LinkType.None;
            LinkID = -1;
            LinkedItemID = null;
        }

        public LinkItem2(string link) {
            LinkID = -1;
            this.Link = link;
            this.LinkedItemID = null;
            if(link == null) {
                this.Type = LinkType.None;
            }
            else {
                bool Url = link.IndexOf("://") != -1;
                bool Email = link.IndexOf("mailto:") != -1;

                if ((!Url) && (link.IndexOf("ph:") != -1)) {
                    Type = LinkType.Phone;
                }
                else if (Url) {
                    Type = LinkType.URL;
                }
                else if (Email) {
                    Type = LinkType.Email;
                }
                else {
                    Type = LinkType.File;
                }
            }
        }

        public LinkItem2(LinkType type, string link) {
            this.LinkID = -1;
            this.Type = type;
            this.Link = link;
            this.LinkedItemID = null;
        }

        /// <summary>
        /// Needs the reader positioned on a row with LinkID, Name, Type, Link, LinkItemID and
        /// OriginalFilename columns; Type is read as its integer value.
        /// </summary>
        public LinkItem2(SQLiteDataReader reader) {
            this.LinkID = reader.GetInt64(reader.GetOrdinal("LinkID"));
            this.Name = reader.GetString(reader.GetOrdinal("Name"));
            this.Type = (LinkType)reader.GetInt32(reader.GetOrdinal("Type"));
            this.Link = reader.GetStringEx(reader.GetOrdinal("Link"));
            this.LinkedItemID = reader.GetInt64Ex(reader.GetOrdinal("LinkItemID"));
            this.OriginalFilename = reader.GetStringEx(reader.GetOrdinal("OriginalFilename"));
        }

        /// <summary>
        /// The copy keeps every other field as it is, including LinkedItemID and OriginalFilename.
        /// </summary>
        public object Clone() {
            LinkItem2 Cloned = (LinkItem2)this.MemberwiseClone();
            // Ensure we don't have an ID
            Cloned.LinkID = -1;
            return Cloned;
        }
    }
}
