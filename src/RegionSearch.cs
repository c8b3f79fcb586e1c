using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Text;
using System.Collections.ObjectModel;

namespace XAMLRegions
{
    /// <summary>
    /// Searches the buffer for XAML Regions
    /// </summary>
    internal sealed class RegionSearch
    {
        /// <summary>
        /// The name is capture group 1; the parser relies on there being exactly two groups. Both
        /// patterns ignore case, so "region" and "REGION" match too.
        /// </summary>
        private readonly Regex startRegionText =
            new Regex(@"<!--\s*#?Region:*\s*(.*)\s*-->", RegexOptions.IgnoreCase);

        /// <summary>
        /// Checked only when the start pattern fails on the same line, so a line matching both
        /// counts as a start.
        /// </summary>
        private readonly Regex endRegionText =
            new Regex(@"<!--\s*#?End ?Region*\s*(.*)\s*-->", RegexOptions.IgnoreCase);

        private ITextBuffer buffer = null;
        private List<Region> regions = new List<Region>();
        private ITextSnapshot currentSnapshot = null;

        /// <summary>
        /// Event to fire when regions have changed
        /// </summary>
        public event EventHandler RegionsChanged = null;

        /// <summary>
        /// Current snapshot
        /// </summary>
        public ITextSnapshot CurrentSnapshot
        {
            get
            {
                return currentSnapshot;
            }
        }

        /// <summary>
        /// Start of change.  Int.Max if no change.
        /// </summary>
        public int ChangeStart { get; private set; }

        /// <summary>
        /// End of change.  -1 if no change.
        /// </summary>
        public int ChangeEnd { get; private set; }

        /// <summary>
        /// Registers the buffer to be parsed
        /// </summary>
        /// <param name="buffer"></param>
        internal void RegisterBuffer(ITextBuffer buffer)
        {
            this.buffer = buffer;
            this.currentSnapshot = buffer.CurrentSnapshot;
            buffer.Changed += this.buffer_Changed;
            this.Parse();
        }

        /// <summary>
        /// Returns the list of detected regions
        /// </summary>
        /// <returns></returns>
        internal ReadOnlyCollection<Region> GetRegions()
        {
            return this.regions.AsReadOnly();
        }

        /// <summary>
        /// Returns the current buffer snapshot
        /// </summary>
        /// <returns></returns>
        internal ITextSnapshot GetCurrentSnapshot()
        {
            return this.currentSnapshot;
        }

        /// <summary>
        /// Event for buffer changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void buffer_Changed(object sender, TextContentChangedEventArgs e)
        {
            // The event might not be for the buffer we're tracking...
            ITextBuffer eventBuffer = (ITextBuffer)sender;
            if (e.After != eventBuffer.CurrentSnapshot)
                return;  // ignore this event...it's for an old snapshot

            // Re-process the XAML...
            this.Parse();
        }

        /// <summary>
        /// Parses the buffer for regions...
        /// </summary>
        private void Parse()
        {
            // Save off the old snapshot
            ITextSnapshot oldSnapshot = this.currentSnapshot;
            // Taken before the line scan so new regions and their spans all use one snapshot. The
            // old snapshot is kept so the previous regions can be translated forward.
            this.currentSnapshot = this.buffer.CurrentSnapshot;

            // Detect the new region list
            List<Region> newRegions = new List<Region>();
            // Innermost open region. Open regions form a stack through PartialParent, and null
            // means none is open.
            PartialRegion bottom = null;
            foreach (ITextSnapshotLine line in this.currentSnapshot.Lines)
            {
                int startIndex = -1, length = 0;
                string lineText = line.GetText();

                Match matchStart = startRegionText.Match(lineText);
                Match matchEnd = endRegionText.Match(lineText);

                // Detect a region start/end line
                if (matchStart.Success && matchStart.Groups.Count == 2)
                {
                    startIndex = matchStart.Index;
                    length = matchStart.Length;
                    string regionName = matchStart.Groups[1].Value;
                    regionName = regionName.Trim();
                    if (regionName.Length == 0)
                        regionName = "...";

                    // Outside any region the current level counts as 1, so a start with no
                    // explicit level opens at level 2.
                    int currentLevel = (bottom != null) ? bottom.Level : 1;
                    int newLevel;
                    if (!TryGetLevel(lineText, startIndex, out newLevel))
                        newLevel = currentLevel + 1;

                    // A start at the same level as the open region closes it on this line and
                    // opens a sibling under the same parent. The closed piece keeps its name, with
                    // no end offset or length.
                    if (currentLevel == newLevel && bottom != null)
                    {
                        Region newPiece = new Region
                        {
                            Name = bottom.Name,
                            Level = bottom.Level,
                            StartLine = bottom.StartLine,
                            StartOffset = bottom.StartOffset,
                            StartLength = bottom.StartLength,
                            EndLine = line.LineNumber
                        };
                        newRegions.Add(newPiece);
                        bottom = new PartialRegion
                        {
                            Name = regionName,
                            Level = newLevel,
                            StartLine = line.LineNumber,
                            StartOffset = startIndex,
                            StartLength = length,
                            PartialParent = bottom.PartialParent
                        };
                    }
                    else
                    {
                        bottom = new PartialRegion
                        {
                            Name = regionName,
                            Level = newLevel,
                            StartLine = line.LineNumber,
                            StartOffset = startIndex,
                            StartLength = length,
                            PartialParent = bottom
                        };
                    }
                }
                else if (matchEnd.Success)
                {
                    length = matchEnd.Length;
                    int currentLevel = (bottom != null) ? bottom.Level : 1;
                    int newLevel;
                    // startIndex is still -1 here, so the level is read from the whole line.
                    if (!TryGetLevel(lineText, startIndex, out newLevel))
                        newLevel = currentLevel;

                    // An end whose level differs from the open region, or an end with nothing
                    // open, is ignored. A region left open at the end of the buffer is never
                    // added.
                    if (bottom != null && currentLevel == newLevel)
                    {
                        Region newPiece = new Region
                        {
                            Name = bottom.Name,
                            Level = currentLevel,
                            StartLine = bottom.StartLine,
                            StartOffset = bottom.StartOffset,
                            StartLength = bottom.StartLength,
                            EndLine = line.LineNumber,
                            EndOffset = matchEnd.Index,
                            EndLength = length
                        };
                        newRegions.Add(newPiece);
                        bottom = bottom.PartialParent;
                    }
                }
            }

            #region Changed Regions
            // Old regions are mapped to the current snapshot so their spans can be compared with
            // the new ones. Regions that are no longer present show up in the difference below.
            List<Span> oldSpans = new List<Span>(this.regions.Select(r =>
                {
                    SnapshotSpan old = AsSnapshotSpan(r, oldSnapshot);
                    return old.TranslateTo(this.currentSnapshot, SpanTrackingMode.EdgeExclusive).Span;
                }));

            List<Span> newSpans = new List<Span>(newRegions.Select(r =>
            {
                return AsSnapshotSpan(r, this.currentSnapshot).Span;
            }));

            NormalizedSpanCollection oldSpanCollection = new NormalizedSpanCollection(oldSpans);
            NormalizedSpanCollection newSpanCollection = new NormalizedSpanCollection(newSpans);

            // Determine the changed spans, and raise a changed event (the tagger will
            // render the change
            NormalizedSpanCollection removed = NormalizedSpanCollection.Difference(oldSpanCollection, newSpanCollection);

            // int.MaxValue and -1 mean "no change". ChangeStart > ChangeEnd holds only when
            // nothing was removed and there are no regions.
            this.ChangeStart = int.MaxValue;
            this.ChangeEnd = -1;

            if (removed.Count > 0)
            {
                this.ChangeStart = removed[0].Start;
                this.ChangeEnd = removed[removed.Count - 1].End;
            }

            // The range covers every new region, not just the edited ones. Regions are added when
            // they close, so the sorted collection gives the smallest start and largest end.
            if (newSpanCollection.Count > 0)
            {
                this.ChangeStart = Math.Min(this.ChangeStart, newSpanCollection[0].Start);
                this.ChangeEnd = Math.Max(this.ChangeEnd, newSpanCollection[newSpanCollection.Count - 1].End);
            }

            this.regions = newRegions;

            // No event when the range is empty. The regions list was still replaced above.
            if (this.ChangeStart > this.ChangeEnd)
                return;

            if (RegionsChanged != null)
                RegionsChanged(this, EventArgs.Empty);
            #endregion
        }

        /// <summary>
        /// Returns whether the text passsed in has an explicit
        /// nesting level.  This takes the format #<number>
        /// For example <!-- Region #2: MyRegion -->
        /// </summary>
        /// <param name="text">The text to check</param>
        /// <param name="level">The outparam for the level</param>
        /// <returns></returns>
        private static bool TryGetLevel(string text, int startIndex, out int level)
        {
            level = -1;

            // The digits right after the first '#' that has any, so "#Region" gives no level.
            Match match = Regex.Match(text.Substring(startIndex + 1), @"#(\d+)");
            if (match.Success && int.TryParse(match.Groups[1].Value, out level))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts the passed in region to a SnapshotSpan
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        private static SnapshotSpan AsSnapshotSpan(Region region, ITextSnapshot snapshot)
        {
            ITextSnapshotLine startLine = snapshot.GetLineFromLineNumber(region.StartLine);
            // The span runs from the start marker to the end of the end line, so a closing marker
            // is always folded in.
            ITextSnapshotLine endLine = (region.StartLine == region.EndLine) ? startLine : snapshot.GetLineFromLineNumber(region.EndLine);
            return new SnapshotSpan(startLine.Start + region.StartOffset, endLine.End);
        }

    }
}
