/*
 * Defines the light blue marker format that RegionColorMarkerTag names, shown to users as an
 * editable setting.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.Windows.Media;

namespace XAMLRegions
{
    /// <summary>
    /// Format definition for matching words
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [UserVisible(true)]
    [Name(RegionWordFormatDefinition.DefinitionName)]
    internal class RegionWordFormatDefinition : MarkerFormatDefinition
    {
        /// <summary>
        /// This string links the Name attribute and RegionColorMarkerTag; all must stay identical.
        /// </summary>
        public const string DefinitionName = "MarkerFormatDefinition/RegionWordFormatDefinition";

        /// <summary>
        /// Constructor
        /// </summary>
        public RegionWordFormatDefinition()
        {
            this.BackgroundColor = Colors.LightBlue;
            this.DisplayName = "XAML Region";
            // Sets this marker's drawing order among other markers.
            this.ZOrder = 5;
        }
    }
}
