/*
 * Defines the message names that components pass to one another, each constant's value being the
 * same as its own name, such as OpenRecord or DoQuickFind.
 */
namespace SYTAREX.Data
{
    public static class ComponentMessages
    {
        public const string DoQuickFind = "DoQuickFind";
        public const string OpenRecord = "OpenRecord";
        public const string OpenContact = "OpenContact";
        public const string OpenProject = "OpenProject";
        public const string OpenRole = "OpenRole";

        public const string RefreshRecord = "RefreshRecord";
        public const string ShowDocument = "ShowDocument";
    }
}
