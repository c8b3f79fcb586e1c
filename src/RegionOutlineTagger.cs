using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;

namespace XAMLRegions
{
    /// <summary>
    /// Outline tagger for Region tags
    /// </summary>
    internal sealed class RegionOutlineTagger : ITagger<IOutliningRegionTag>
    {
        /// <summary>
        /// Tags changed event
        /// </summary>
        public event EventHandler<SnapshotSpanEventArgs> TagsChanged = null;

        /// <summary>
        /// Region search object
        /// </summary>
        private readonly RegionSearch regionSearch = new RegionSearch();

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="buffer"></param>
        public RegionOutlineTagger(ITextBuffer buffer)
        {
            this.regionSearch.RegisterBuffer(buffer);
            this.regionSearch.RegionsChanged += new EventHandler(RegionSearch_RegionsChanged);
        }

        /// <summary>
        /// Event for when regions changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegionSearch_RegionsChanged(object sender, EventArgs e)
        {
            if (this.TagsChanged != null)
            {
                ITextSnapshot snapshot = this.regionSearch.CurrentSnapshot;
                // Built before the snapshot check. FromBounds needs start <= end, which
                // RegionSearch guarantees by raising the event only then.
                Span tagSpan = Span.FromBounds(this.regionSearch.ChangeStart, this.regionSearch.ChangeEnd);
                if (snapshot == null)
                    return;

                // Drops the notification if the range runs past the snapshot, rather than building
                // an invalid SnapshotSpan.
                if (tagSpan.End > snapshot.Length)
                    return;

                this.TagsChanged(this, new SnapshotSpanEventArgs(new SnapshotSpan(snapshot, tagSpan)));
            }
        }

        /// <summary>
        /// Returns the tags for region
        /// </summary>
        /// <param name="spans"></param>
        /// <returns></returns>
        public IEnumerable<ITagSpan<IOutliningRegionTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (spans.Count == 0)
                yield break;

            // Get regions
            ReadOnlyCollection<Region> regions = this.regionSearch.GetRegions();
            // Regions are stored as line numbers in this snapshot, so the requested span is
            // translated into it before lines are compared.
            ITextSnapshot currentSnapshot = this.regionSearch.GetCurrentSnapshot();
            
            // Grab start and end...
            SnapshotPoint start = spans[0].Start;
            SnapshotPoint end = spans[spans.Count - 1].End;

            // Spans from two snapshots can't form a single SnapshotSpan.
            if (start.Snapshot == null || end.Snapshot == null || start.Snapshot != end.Snapshot)
                yield break;

            // Nothing to do for an inverted range
            if (end.Position < start.Position)
                yield break;

            SnapshotSpan newSpan = new SnapshotSpan(start, end).TranslateTo(currentSnapshot, SpanTrackingMode.EdgeExclusive);
            int startLine = newSpan.Start.GetContainingLine().LineNumber;
            int endLine = newSpan.End.GetContainingLine().LineNumber;
            
            // Loop, and send off appropriate tagspans
            foreach (Region region in regions)
            {
                // Skip regions not in our coordinate range
                if (region.StartLine > endLine || region.EndLine < startLine)
                    continue;

                // Translate the region lines into the new snapshot
                ITextSnapshotLine startSnapLine = currentSnapshot.GetLineFromLineNumber(region.StartLine);
                // Line lookups come before the skip check below, so an out-of-range line number
                // throws before a region is skipped.
                ITextSnapshotLine endSnapLine = currentSnapshot.GetLineFromLineNumber(region.EndLine);

                // Regions whose start marker has length 0 are never folded.
                if (region.StartLine < 0 || (region.StartLength == 0))
                    continue;

                // The tag is collapsible and not collapsed by default. The region name is both the
                // collapsed text and the hover text.
                yield return new TagSpan<IOutliningRegionTag>(
                    new SnapshotSpan(startSnapLine.Start + region.StartOffset, endSnapLine.End),
                    new OutliningRegionTag(true, false, region.Name, region.Name));
            }
        }
    }
}
