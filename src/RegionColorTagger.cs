/*
 * Produces marker tags that highlight the region start and end comment text found by its own
 * RegionSearch. The constructor hands the buffer to that search, which parses at once and
 * re-parses when the buffer changes, and each RegionsChanged is passed on as TagsChanged over the
 * ChangeStart to ChangeEnd range. The editor then calls GetTags, which keeps the parsed regions
 * touching the requested lines and yields a tag for each start marker and, when one was matched,
 * its end marker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.Collections.ObjectModel;

namespace XAMLRegions
{
    /// <summary>
    /// Colorizer for regions
    /// </summary>
    internal class RegionColorTagger : ITagger<RegionColorMarkerTag>
    {
        public event EventHandler<SnapshotSpanEventArgs> TagsChanged = null;

        private readonly RegionSearch regionSearch = new RegionSearch();

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="buffer"></param>
        public RegionColorTagger(ITextBuffer buffer)
        {
            this.regionSearch.RegisterBuffer(buffer);
            this.regionSearch.RegionsChanged += new EventHandler(RegionSearch_RegionsChanged);
        }

        /// <summary>
        /// Event for when regions have changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegionSearch_RegionsChanged(object sender, EventArgs e)
        {
            if (this.TagsChanged != null)
            {
                ITextSnapshot snapshot = this.regionSearch.CurrentSnapshot;
                // RegionsChanged is raised only when ChangeStart is not above ChangeEnd, so the
                // int.MaxValue and -1 "no change" pair never reaches FromBounds.
                Span tagSpan = Span.FromBounds(this.regionSearch.ChangeStart, this.regionSearch.ChangeEnd);
                if (snapshot == null)
                    return;

                // The range was measured on the parsed snapshot; this stops a span running past
                // its end from being built.
                if (tagSpan.End > snapshot.Length)
                    return;

                this.TagsChanged(this, new SnapshotSpanEventArgs(new SnapshotSpan(snapshot, tagSpan)));
            }
        }

        /// <summary>
        /// Returns the tags for the regions
        /// </summary>
        /// <param name="spans"></param>
        /// <returns></returns>
        public IEnumerable<ITagSpan<RegionColorMarkerTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (spans.Count == 0)
                yield break;

            // Get regions
            ReadOnlyCollection<Region> regions = this.regionSearch.GetRegions();
            // Region line numbers and offsets belong to this snapshot, so both values must come
            // from the same parse.
            ITextSnapshot currentSnapshot = this.regionSearch.GetCurrentSnapshot();

            SnapshotPoint start = spans[0].Start;
            SnapshotPoint end = spans[spans.Count - 1].End;

            if (start.Snapshot == null || end.Snapshot == null || start.Snapshot != end.Snapshot)
                yield break;

            if (end.Position < start.Position)
                yield break;

            // Translate the new span
            SnapshotSpan newSpan = new SnapshotSpan(start, end).TranslateTo(currentSnapshot, SpanTrackingMode.EdgeExclusive);
            // The request is translated into the parsed snapshot so its line numbers compare
            // directly with the region lines.
            int startLine = newSpan.Start.GetContainingLine().LineNumber;
            int endLine = newSpan.End.GetContainingLine().LineNumber;

            foreach (Region region in regions)
            {
                // Skip items out of our coordinates
                if (region.StartLine > endLine || region.EndLine < startLine)
                    continue;

                // Translate the region lines into the new snapshot
                ITextSnapshotLine startSnapLine = currentSnapshot.GetLineFromLineNumber(region.StartLine);
                ITextSnapshotLine endSnapLine = currentSnapshot.GetLineFromLineNumber(region.EndLine);

                // Skipping here also drops the end marker, since the loop moves to the next
                // region.
                if (region.StartLine < 0 || (region.StartLength == 0))
                    continue;

                // The start marker is the matched comment, at StartOffset characters into the
                // start line.
                var startSpan = new SnapshotSpan(startSnapLine.Start + region.StartOffset, region.StartLength);
                yield return new TagSpan<RegionColorMarkerTag>(startSpan, new RegionColorMarkerTag());

                // A region closed by a same-level start has EndLength 0, so only its start marker
                // is highlighted.
                if (region.EndLine < 0 || (region.EndLength == 0))
                    continue;

                var endSpan = new SnapshotSpan(endSnapLine.Start + region.EndOffset, region.EndLength);
                yield return new TagSpan<RegionColorMarkerTag>(endSpan, new RegionColorMarkerTag());
            }
        }
    }
}
