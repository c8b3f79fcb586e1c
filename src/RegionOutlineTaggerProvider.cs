/*
 * Exported through MEF for XAML and XML content, it hands the editor one outlining tagger per
 * buffer.
 */
using System;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace XAMLRegions
{
    /// <summary>
    /// Outlining tagger definition
    /// </summary>
    [Export(typeof(ITaggerProvider))]
    [ContentType("XAML")]
    [ContentType("XML")]
    [TagType(typeof(IOutliningRegionTag))]
    internal sealed class RegionOutlineTaggerProvider : ITaggerProvider
    {
        /// <summary>
        /// Creates the RegionOutlineTagger
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public ITagger<T> CreateTagger<T>(ITextBuffer buffer) where T : ITag
        {
            Func<ITagger<T>> sc = delegate()
            {
                // The as cast yields null, not an exception, when the tagger cannot serve as
                // ITagger<T>.
                return new RegionOutlineTagger(buffer) as ITagger<T>;
            };
            // The buffer property bag is keyed on ITagger<T>, so repeated requests for one buffer
            // reuse the same tagger and its single RegionSearch.
            return buffer.Properties.GetOrCreateSingletonProperty<ITagger<T>>(sc);
        }
    }
}
