/*
 * Checks that wrapping an outer region around an existing one raises TagsChanged for a span
 * covering the whole outer region. The same span must come back as the region's tag.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using TextBufferStub;
using Xunit;

namespace XAMLRegions.Tests
{
    public class RegionSearchTests
    {
        [Fact]
        public void TagsChangedCoversAnOuterRegionWrappedAroundAnInnerOne()
        {
            var buffer = new TextBuffer("<A>\n<!-- Region Inner -->\n<B/>\n<!-- EndRegion -->\n</A>\n");
            ITagger<IOutliningRegionTag> tagger = new RegionOutlineTaggerProvider().CreateTagger<IOutliningRegionTag>(buffer);
            var changed = new List<SnapshotSpan>();
            // Only the last raised span is asserted, so any earlier events are kept but not
            // checked.
            tagger.TagsChanged += (sender, e) => changed.Add(e.Span);

            buffer.Insert(0, "<!-- Region Outer -->\n");
            // The EndRegion goes after the final line break, closing Outer; the text is now 55 +
            // 22 + 19 = 96 characters.
            buffer.Insert(buffer.CurrentSnapshot.Length, "<!-- EndRegion -->\n");

            // 95 stops before the last line break, at the end of the EndRegion line.
            Assert.Equal(new Span(0, 95), changed[changed.Count - 1].Span);
            // Outer is the second tag, after Inner, which closes first.
            Assert.Equal(new Span(0, 95), RegionOutlineTaggerTests.AllTags(tagger, buffer)[1].Span.Span);
        }
    }
}
