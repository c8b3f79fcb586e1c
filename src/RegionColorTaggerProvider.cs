/*
 * Gives the editor, through MEF, a tagger of region marker colours for XAML and XML buffers. Each
 * call to CreateTagger goes through the buffer's property collection, so one tagger per buffer and
 * type argument is built and then shared by later callers.
 */
using System;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace XAMLRegions
{
    /// <summary>
    /// Region marker colour tagger definition
    /// </summary>
    [Export(typeof(ITaggerProvider))]
    [ContentType("XAML")]
    [ContentType("XML")]
    [TagType(typeof(RegionColorMarkerTag))]
    internal sealed class RegionColorTaggerProvider : ITaggerProvider
    {
        /// <summary>
        /// Creates the RegionColorTagger
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public ITagger<T> CreateTagger<T>(ITextBuffer buffer) where T : ITag
        {
            // Deferred so a new tagger is only built when the buffer holds none yet.
            Func<ITagger<T>> sc = delegate()
            {
                // The as cast yields null when RegionColorTagger is not an ITagger of the
                // requested T.
                return new RegionColorTagger(buffer) as ITagger<T>;
            };
            // The key is the type ITagger<T>, so a second call for the same buffer gets the stored
            // tagger back.
            return buffer.Properties.GetOrCreateSingletonProperty<ITagger<T>>(sc);
        }
    }
}
