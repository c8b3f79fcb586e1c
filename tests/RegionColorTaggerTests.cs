/*
 * Checks that the colour tagger tags the start and end marker comments of closed regions and
 * nothing else. The buffer is the stub one, and the whole-snapshot query comes from
 * RegionOutlineTaggerTests.
 */
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using TextBufferStub;
using Xunit;

namespace XAMLRegions.Tests
{
    public class RegionColorTaggerTests
    {
        [Fact]
        public void TagsEachStartAndEndMarkerOfClosedRegions()
        {
            // Outer starts mid-line after <A> and ends before </A>. Region Open on the last line
            // has no EndRegion, so it should get no tag.
            var buffer = new TextBuffer(
                "<A> <!-- Region Outer --> x\n" +
                "  <!-- Region Inner -->\n" +
                "  <!-- EndRegion -->\n" +
                "<!-- EndRegion --></A>\n" +
                "<!-- Region Open -->\n");
            ITagger<RegionColorMarkerTag> tagger = new RegionColorTaggerProvider().CreateTagger<RegionColorMarkerTag>(buffer);

            var tags = RegionOutlineTaggerTests.AllTags(tagger, buffer);
            // The Inner pair is expected before Outer's markers, though Outer's start comes first
            // in the text.
            Assert.Equal(new[]
            {
                "<!-- Region Inner -->", "<!-- EndRegion -->", "<!-- Region Outer -->", "<!-- EndRegion -->",
            }, tags.Select(t => t.Span.GetText()));
            // These are the 0-based lines of the same four markers, in the same order.
            Assert.Equal(new[] { 1, 2, 0, 3 }, tags.Select(t => t.Span.Start.GetContainingLine().LineNumber));
            // Every tag carries the same type string, whichever marker it covers.
            Assert.All(tags, t => Assert.Equal("MarkerFormatDefinition/RegionWordFormatDefinition", t.Tag.Type));
        }
    }
}
