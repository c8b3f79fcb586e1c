/*
 * Tests the outlining tagger on the stub buffer. They cover which marker pairs become collapsible
 * regions, the span and collapsed form of each, how an explicit #level closes an open region, and
 * how a span from an older snapshot is answered in the current one. AllTags queries the whole
 * current snapshot and is shared with the other test classes.
 */
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using TextBufferStub;
using Xunit;

namespace XAMLRegions.Tests
{
    public class RegionOutlineTaggerTests
    {
        /// <summary>
        /// Asks a tagger for the tags of the whole current snapshot, as the editor does
        /// </summary>
        internal static ITagSpan<T>[] AllTags<T>(ITagger<T> tagger, ITextBuffer buffer) where T : ITag
        {
            ITextSnapshot snapshot = buffer.CurrentSnapshot;
            // GetTags takes a normalized collection, so the single whole-text span is wrapped.
            // ToArray enumerates once, so callers can index the result and run it again for each
            // query.
            return tagger.GetTags(new NormalizedSnapshotSpanCollection(new SnapshotSpan(snapshot, 0, snapshot.Length))).ToArray();
        }

        [Fact]
        public void FoldsClosedRegionsFromStartMarkerToEndOfEndLine()
        {
            var buffer = new TextBuffer(
                "<!-- EndRegion -->\n" +
                "<Grid>\n" +
                "  <!-- Region Layout -->\n" +
                "  <!-- Region -->\n" +
                "  <Button/>\n" +
                "  <!-- EndRegion -->\n" +
                "  <!-- EndRegion --> <!-- tail -->\n" +
                "  <!-- Region Open -->\n" +
                "</Grid>");
            var provider = new RegionOutlineTaggerProvider();
            ITagger<IOutliningRegionTag> tagger = provider.CreateTagger<IOutliningRegionTag>(buffer);

            // Repeated CreateTagger calls for one buffer must return the same tagger instance.
            Assert.Same(tagger, provider.CreateTagger<IOutliningRegionTag>(buffer));
            // The text and collapsed form are joined with '|' so that one string comparison checks
            // both.
            var tags = AllTags(tagger, buffer).Select(t => t.Span.GetText() + "|" + t.Tag.CollapsedForm).ToArray();
            // Each region starts at its Region marker, not at the indentation. It runs to the end
            // of the line of its EndRegion, including trailing text such as <!-- tail -->. The
            // unnamed region collapses to "...", the named one to its name, and the inner region
            // is listed first.
            Assert.Equal(new[]
            {
                "<!-- Region -->\n  <Button/>\n  <!-- EndRegion -->|...",
                "<!-- Region Layout -->\n  <!-- Region -->\n  <Button/>\n  <!-- EndRegion -->\n  <!-- EndRegion --> <!-- tail -->|Layout",
            }, tags);
        }

        [Fact]
        public void ExplicitLevelClosesTheOpenRegionAndOpensASibling()
        {
            var buffer = new TextBuffer(
                "<!-- Region #2: A -->\n" +
                "<X/>\n" +
                "<!-- Region #2: B -->\n" +
                "<Y/>\n" +
                "<!-- EndRegion #3 -->\n" +
                "<!-- EndRegion #2 -->\n");
            ITagger<IOutliningRegionTag> tagger = new RegionOutlineTaggerProvider().CreateTagger<IOutliningRegionTag>(buffer);

            var tags = AllTags(tagger, buffer).Select(t => string.Format("{0}-{1} {2}",
                t.Span.Start.GetContainingLine().LineNumber, t.Span.End.GetContainingLine().LineNumber, t.Tag.CollapsedForm));
            Assert.Equal(new[] { "0-2 #2: A", "2-5 #2: B" }, tags);
            Assert.Equal(buffer.CurrentSnapshot.GetLineFromLineNumber(2).End, AllTags(tagger, buffer)[0].Span.End);
        }

        [Fact]
        public void SpanOfAnOlderSnapshotIsTranslatedAndOnlyRegionsInItAreTagged()
        {
            var buffer = new TextBuffer(
                "<!-- Region A -->\n<X/>\n<!-- EndRegion -->\n" +
                "<!-- Region B -->\n<Y/>\n<!-- EndRegion -->");
            ITagger<IOutliningRegionTag> tagger = new RegionOutlineTaggerProvider().CreateTagger<IOutliningRegionTag>(buffer);
            ITextSnapshot old = buffer.CurrentSnapshot;
            // The span is built on the snapshot from before the edit.
            var linesOfB = new SnapshotSpan(old.GetLineFromLineNumber(3).Start, old.GetLineFromLineNumber(5).End);

            // Inserting "<Top/>\n" shifts all text by 7 characters and one line and makes a new
            // snapshot.
            buffer.Insert(0, "<Top/>\n");

            // Only B lies in the stale span, so exactly one tag is expected. It must be in the
            // current snapshot with B's full text, so the span is moved forward rather than read
            // at its old positions.
            ITagSpan<IOutliningRegionTag> tag = Assert.Single(tagger.GetTags(new NormalizedSnapshotSpanCollection(linesOfB)));
            Assert.Same(buffer.CurrentSnapshot, tag.Span.Snapshot);
            Assert.Equal("<!-- Region B -->\n<Y/>\n<!-- EndRegion -->", tag.Span.GetText());
        }
    }
}
