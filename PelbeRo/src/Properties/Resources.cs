/*
 * Gives the ribbon its images as static properties; each one calls Blank with the side length its
 * name ends in, 16 or 32 pixels, and the two names with no size suffix, icon_cogs and
 * icon_document, take 16. Because they are expression-bodied properties, every read builds a fresh
 * Bitmap rather than returning a shared one, so two reads of the same property never give the same
 * object.
 */
using System.Drawing;

namespace PelbeRo.Properties
{
    /// <summary>
    /// The ribbon's images. Placeholders: each is a blank image of its size until the art is had.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Builds a square bitmap whose width and height are both size pixels; for example,
        /// Blank(32) gives 32 by 32. Each call makes a new Bitmap, and as a GDI+ image it holds
        /// unmanaged memory until it is disposed.
        /// </summary>
        private static Bitmap Blank(int size) => new Bitmap(size, size);

        /// <summary>
        /// Each 16x16 property passes 16 to Blank, matching the suffix of its name.
        /// </summary>
        internal static Bitmap admin_16x16 => Blank(16);
        internal static Bitmap Analysis_16x16 => Blank(16);
        internal static Bitmap compare_16x16 => Blank(16);
        internal static Bitmap connections_16x16 => Blank(16);
        internal static Bitmap convert_16x16 => Blank(16);
        internal static Bitmap dimensions_16x16 => Blank(16);
        internal static Bitmap documents_16x16 => Blank(16);
        internal static Bitmap drilldown_16x16 => Blank(16);
        /// <summary>
        /// Each 32x32 property passes 32, giving four times the pixels of a 16-pixel image: 1024
        /// against 256.
        /// </summary>
        internal static Bitmap drilldown_32x32 => Blank(32);
        internal static Bitmap filters_32x32 => Blank(32);
        internal static Bitmap function_run_16x16 => Blank(16);
        internal static Bitmap function_wizard_32x32 => Blank(32);
        internal static Bitmap help_16x16 => Blank(16);
        internal static Bitmap icon_cogs => Blank(16);
        internal static Bitmap icon_document => Blank(16);
        internal static Bitmap log_16x16 => Blank(16);
        internal static Bitmap login_32x32 => Blank(32);
        internal static Bitmap manage_32x32 => Blank(32);
        internal static Bitmap objects_16x16 => Blank(16);
        internal static Bitmap objects_permissions_16x16 => Blank(16);
        internal static Bitmap open_32x32 => Blank(32);
        internal static Bitmap password_16x16 => Blank(16);
        internal static Bitmap publish_16x16 => Blank(16);
        internal static Bitmap publish_32x32 => Blank(32);
        internal static Bitmap query_16x16 => Blank(16);
        internal static Bitmap RDI_16x16 => Blank(16);
        internal static Bitmap register_16x16 => Blank(16);
        internal static Bitmap Register_Server_16x16 => Blank(16);
        internal static Bitmap report_32x32 => Blank(32);
        internal static Bitmap repoviews_16x16 => Blank(16);
        internal static Bitmap save_32x32 => Blank(32);
        internal static Bitmap servers_16x16 => Blank(16);
        internal static Bitmap settings_16x16 => Blank(16);
        internal static Bitmap spreadsheet_32x32 => Blank(32);
        internal static Bitmap table_16x16 => Blank(16);
        internal static Bitmap tools_16x16 => Blank(16);
        internal static Bitmap trace_function_16x16 => Blank(16);
        internal static Bitmap undo_publishing_16x16 => Blank(16);
        internal static Bitmap user_roles_16x16 => Blank(16);
        internal static Bitmap users_16x16 => Blank(16);
        internal static Bitmap validation_list_16x16 => Blank(16);
        internal static Bitmap workbook_32x32 => Blank(32);
    }
}
