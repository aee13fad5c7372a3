namespace TreNotes {
    class ItemIcons {
        // The default icon for a standard item
        public const short DefaultIcon = 826;
    }
}
