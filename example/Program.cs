using System;
using System.IO;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using TextBufferStub;

namespace XAMLRegions.Example
{
    /// <summary>
    /// Plays Visual Studio's part: loads a XAML file into a text buffer, asks the extension's
    /// tagger providers for taggers and the taggers for the tags of the whole file
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Prints each outlining region, then each coloured region marker, with 1-based line numbers
        /// </summary>
        /// <param name="args">The XAML file</param>
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: XAMLRegions.Example File.xaml");
                return 2;
            }

            var buffer = new TextBuffer(File.ReadAllText(args[0]));
            ITextSnapshot snapshot = buffer.CurrentSnapshot;
            var whole = new NormalizedSnapshotSpanCollection(new SnapshotSpan(snapshot, 0, snapshot.Length));

            ITagger<IOutliningRegionTag> outlineTagger = new RegionOutlineTaggerProvider().CreateTagger<IOutliningRegionTag>(buffer);
            foreach (ITagSpan<IOutliningRegionTag> tag in outlineTagger.GetTags(whole))
            {
                Console.WriteLine("region lines {0}-{1}: {2}",
                    tag.Span.Start.GetContainingLine().LineNumber + 1,
                    tag.Span.End.GetContainingLine().LineNumber + 1,
                    tag.Tag.CollapsedForm);
            }

            ITagger<RegionColorMarkerTag> colorTagger = new RegionColorTaggerProvider().CreateTagger<RegionColorMarkerTag>(buffer);
            foreach (ITagSpan<RegionColorMarkerTag> tag in colorTagger.GetTags(whole))
            {
                Console.WriteLine("marker line {0}: {1}", tag.Span.Start.GetContainingLine().LineNumber + 1, tag.Span.GetText());
            }

            return 0;
        }
    }
}
