using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Text;

namespace XAMLRegions
{
    /// <summary>
    /// Region Color Marker tag
    /// </summary>
    internal sealed class RegionColorMarkerTag : TextMarkerTag
    {
        /// <summary>
        /// CTOR
        /// </summary>
        public RegionColorMarkerTag()
            : base(XAMLRegions.RegionWordFormatDefinition.DefinitionName)
        {
        }
    }
}
