namespace LannoBex.Transport.Business
{
    /// <summary>
    /// Where a signature or disclaimer goes in the body, as the catalog item's Behaviour GUID in
    /// its "D" text form. The Turkish and English catalogs use their own GUIDs for the same three
    /// places.
    /// </summary>
    public static class BehaviourType
    {
        /// <summary>
        /// GUIDs of the Turkish catalog.
        /// </summary>
        public static class Turkish
        {
            /// <summary>
            /// The same place has a different GUID in each catalog, so a check must compare against
            /// both sets.
            /// </summary>
            public const string PrependEnterpriceToMessage = "cc028965-d874-4027-b15b-acc22e85dcc7";
            public const string PlaceBelowNewMessageBeforeSeperatorLine = "8987a1ae-8457-4751-92c1-79282f8cbe01";
            public const string PlaceAfterMessageNotSeperatorLine = "b2744c7d-02a7-4545-8718-1013235ddfe0";
        }

        /// <summary>
        /// GUIDs of the English catalog (ConditionHelper's Prepend/Seperator/AppendBehaviour).
        /// </summary>
        public static class English
        {
            /// <summary>
            /// Lowercase "D" form, as Guid.ToString() gives it. An ordinal compare with an
            /// uppercase GUID text would not match.
            /// </summary>
            public const string PrependEnterpriceToMessage = "30917874-11cf-4ec1-b3d7-dad6a47796c0";
            public const string PlaceBelowNewMessageBeforeSeperatorLine = "8d2c3829-5515-4ab6-9872-5397b30ad2c1";
            public const string PlaceAfterMessageNotSeperatorLine = "8bd1aa38-8bf9-419e-adaf-5e38b6dc0f78";
        }
    }
}
