#pragma warning disable CA1305

namespace TreNotes
{
    using System;
    using System.IO;
    using System.Globalization;
    using DordeLin.Extensions;

    /// <summary>
    /// A tree items link
    /// </summary>
    internal class LinkItem
    {
        /// <summary>
        /// Maximum allowable name length
        /// </summary>
        public const int MaxNameLength = 128;

        /// <summary>
        /// Link string
        /// </summary>
        private string link;

        /// <summary>
        /// Item link
        /// </summary>
        private BasicItem itemLink;

        /// <summary>
        /// Gets or set the link type
        /// </summary>
        public LinkType Type { get; set; }

        /// <summary>
        /// Gets or sets the link name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the link
        /// </summary>
        public string Link
        {
            get
            {
                return link;
            }

            set
            {
                link = value;
                // A null link has type None.
                if (link == null)
                {
                    this.Type = LinkType.None;
                    return;
                }

                var hasSchemeDelimiter = link.IndexOf("://") != -1;
                var isEmail = link.IndexOf("mailto:") != -1;

                if ((!hasSchemeDelimiter) && (link.IndexOf("ph:") != -1))
                {
                    this.Type = LinkType.Phone;
                    return;
                }

                if (hasSchemeDelimiter)
                {
                    this.Type = LinkType.URL;
                    return;
                }

                if (isEmail)
                {
                    this.Type = LinkType.Email;
                    return;
                }

                if (String.Compare(link, 0, "!", 0, 1, true, CultureInfo.InvariantCulture) == 0)
                {
                    this.Type = LinkType.Item;
                    return;
                }

                this.Type = LinkType.File;
            }
        }

        /// <summary>
        /// Gets or sets the item link
        /// </summary>
        public BasicItem ItemLink
        {
            get
            {
                return this.itemLink;
            }

            set
            {
                this.itemLink = value;
                // Setting the target clears the text. SaveBranch writes "!id" into a clone
                // instead.
                this.link = string.Empty;
                this.Type = LinkType.Item;
            }
        }

        /// <summary>
        /// Clone this item
        /// </summary>
        /// <returns>The cloned item</returns>
        public LinkItem Clone()
        {
            // A shallow copy: itemLink still refers to the same item. Fields are set directly so
            // the Link setter does not derive Type again.
            return new LinkItem { Name = this.Name, link = this.link, itemLink = this.itemLink, Type = this.Type };
        }

        /// <summary>
        /// Restore the item
        /// </summary>
        /// <param name="Reader">The reader to use</param>
        /// <param name="Version">The version of the file</param>
        /// <returns>A value indicating if the operation was successful</returns>
        public bool Restore(BinaryReader Reader, int Version)
        {
            // Before format 600 only the link text is stored, so the name is derived from it.
            // Phone links drop the first three characters ("ph:123" gives "123"), and item links
            // get no name.
            if (Version < 600)
            {
                // Original code, name defaults to same as link
                this.Link = Reader.RestoreString();
                switch (this.Type)
                {
                    case LinkType.Item:
                        break;
                    case LinkType.Phone:
                        this.Name = link.Substring(3);
                        break;
                    default:
                        this.Name = link;
                        break;
                }
            }
            else
            {
                // Link name (defaults to same as link)
                this.Name = Reader.RestoreString();

                // Save the link
                this.Link = Reader.RestoreString();
            }

            return true;
        }

        /// <summary>
        /// Stores the item
        /// </summary>
        /// <param name="Writer">The writer to use</param>
        /// <param name="Version">The file version to use</param>
        /// <returns>A value indicating if the operation was successful</returns>
        public bool Store(BinaryWriter Writer, int Version)
        {
            // Must mirror Restore: from format 600 the name comes before the link.
            if (Version < 600)
            {
                // Original code
                Writer.StoreString(this.Link);
            }
            else
            {
                // V6+ Code
                Writer.StoreString(this.Name);
                Writer.StoreString(this.Link);
            }

            return true;
        }
    }
}
