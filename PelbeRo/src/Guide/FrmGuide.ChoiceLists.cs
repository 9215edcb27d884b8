/*
 * Groups string-array entries from AProviderFunction into static, read-only option lists for match
 * warnings, trimming and zero display, shared by every FrmGuide instance and built once when the
 * type initializes. Readonly fixes only the field, so any change to a list's contents is seen by
 * every user.
 */
using LanteNor.Providers.LantaLioSystems;
using PelbeRo.Classes;
using Excel = Microsoft.Office.Interop.Excel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PelbeRo.Guide
{
    public partial class FrmGuide : Form
    {
        /// <summary>
        /// Holds the no-warning entry first, then the three vertical match warnings in the same
        /// order they take in LWarnings.
        /// </summary>
        public static readonly List<string[]> LWarningsVertical =
            new List<string[]>
            {
                AProviderFunction.WarningNone,
                AProviderFunction.VerticalNoMatch,
                AProviderFunction.VerticalMultipleMatch,
                AProviderFunction.VerticalNoOrMultipleMatch
            };

        /// <summary>
        /// Holds the three trim entries in this order: match, all, none.
        /// </summary>
        public static readonly List<string[]> LTrim =
            new List<string[]>
            {
                AProviderFunction.TrimMatch,
                AProviderFunction.TrimAll,
                AProviderFunction.TrimNone
            };

        /// <summary>
        /// Combines all ten warning entries, a superset of both the vertical and horizontal lists:
        /// none, then three vertical, three horizontal and three horizontal-and-vertical.
        /// </summary>
        public static readonly List<string[]> LWarnings =
            new List<string[]>
            {
                AProviderFunction.WarningNone,
                AProviderFunction.VerticalNoMatch,
                AProviderFunction.VerticalMultipleMatch,
                AProviderFunction.VerticalNoOrMultipleMatch,
                AProviderFunction.HorizontalNoMatch,
                AProviderFunction.HorizontalMultipleMatch,
                AProviderFunction.HorizontalNoOrMultipleMatch,
                AProviderFunction.HorizontalAndVerticalNoMatch,
                AProviderFunction.HorizontalAndVerticalMultipleMatch,
                AProviderFunction.HorizontalAndVerticalNoOrMultipleMatch
            };

        /// <summary>
        /// Holds only the no-warning entry and the three horizontal match warnings, the mirror of
        /// LWarningsVertical.
        /// </summary>
        public static readonly List<string[]> LWarningsHorizontal =
            new List<string[]>
            {
                AProviderFunction.WarningNone,
                AProviderFunction.HorizontalNoMatch,
                AProviderFunction.HorizontalMultipleMatch,
                AProviderFunction.HorizontalNoOrMultipleMatch
            };

        /// <summary>
        /// Holds the three show-zero entries in this order: on data, always, never.
        /// </summary>
        public static readonly List<string[]> LShowZero =
            new List<string[]>
            {
                AProviderFunction.ShowZeroOnData,
                AProviderFunction.ShowZeroAlways,
                AProviderFunction.ShowZeroNever
            };
    }
}
