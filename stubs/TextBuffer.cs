// Stand-in for Visual Studio's own text buffer, the one that stands behind ITextBuffer in the
// editor and is not to be had outside Visual Studio. It implements the real interfaces of
// Microsoft.VisualStudio.Text.Data, so that the extension's taggers, and the package's own
// SnapshotSpan.TranslateTo, run on it as they do in the editor. Members that nothing calls throw.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace TextBufferStub
{
    /// <summary>
    /// A text buffer whose every edit makes a new immutable snapshot with a new version
    /// </summary>
    public sealed class TextBuffer : ITextBuffer
    {
        private TextSnapshot currentSnapshot;

        /// <summary>
        /// Makes a buffer that holds the given text
        /// </summary>
        /// <param name="text"></param>
        public TextBuffer(string text)
        {
            this.currentSnapshot = new TextSnapshot(this, new TextVersion(this, 0, text.Length), text);
        }

        /// <summary>
        /// Raised after each edit, with the snapshots before and after it
        /// </summary>
        public event EventHandler<TextContentChangedEventArgs> Changed;

        /// <summary>
        /// Properties of the buffer, where the taggers are kept
        /// </summary>
        public PropertyCollection Properties { get; } = new PropertyCollection();

        /// <summary>
        /// The snapshot of the latest edit
        /// </summary>
        public ITextSnapshot CurrentSnapshot
        {
            get
            {
                return this.currentSnapshot;
            }
        }

        /// <summary>
        /// Inserts text at a position
        /// </summary>
        public ITextSnapshot Insert(int position, string text)
        {
            return this.Replace(new Span(position, 0), text);
        }

        /// <summary>
        /// Deletes a span of text
        /// </summary>
        public ITextSnapshot Delete(Span deleteSpan)
        {
            return this.Replace(deleteSpan, string.Empty);
        }

        /// <summary>
        /// Replaces a span of text: records the change on the current version, makes the next
        /// snapshot and raises Changed
        /// </summary>
        public ITextSnapshot Replace(Span replaceSpan, string replaceWith)
        {
            TextSnapshot before = this.currentSnapshot;
            string text = before.GetText();
            var change = new TextChange(replaceSpan.Start, text.Substring(replaceSpan.Start, replaceSpan.Length), replaceWith);
            text = text.Remove(replaceSpan.Start, replaceSpan.Length).Insert(replaceSpan.Start, replaceWith);
            this.currentSnapshot = new TextSnapshot(this, ((TextVersion)before.Version).CreateNext(change, text.Length), text);
            this.Changed?.Invoke(this, new TextContentChangedEventArgs(before, this.currentSnapshot, EditOptions.None, null));
            return this.currentSnapshot;
        }

        public event EventHandler<TextContentChangedEventArgs> ChangedLowPriority { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event EventHandler<TextContentChangedEventArgs> ChangedHighPriority { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event EventHandler<TextContentChangingEventArgs> Changing { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event EventHandler PostChanged { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event EventHandler<ContentTypeChangedEventArgs> ContentTypeChanged { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event EventHandler<SnapshotSpanEventArgs> ReadOnlyRegionsChanged { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public IContentType ContentType { get { throw new NotSupportedException(); } }
        public bool EditInProgress { get { throw new NotSupportedException(); } }
        public void ChangeContentType(IContentType newContentType, object editTag) { throw new NotSupportedException(); }
        public bool CheckEditAccess() { throw new NotSupportedException(); }
        public ITextEdit CreateEdit() { throw new NotSupportedException(); }
        public ITextEdit CreateEdit(EditOptions options, int? reiteratedVersionNumber, object editTag) { throw new NotSupportedException(); }
        public IReadOnlyRegionEdit CreateReadOnlyRegionEdit() { throw new NotSupportedException(); }
        public NormalizedSpanCollection GetReadOnlyExtents(Span span) { throw new NotSupportedException(); }
        public bool IsReadOnly(int position) { throw new NotSupportedException(); }
        public bool IsReadOnly(int position, bool isEdit) { throw new NotSupportedException(); }
        public bool IsReadOnly(Span span) { throw new NotSupportedException(); }
        public bool IsReadOnly(Span span, bool isEdit) { throw new NotSupportedException(); }
        public void TakeThreadOwnership() { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The immutable text of one version of a buffer, split into lines at its line breaks
    /// </summary>
    internal sealed class TextSnapshot : ITextSnapshot
    {
        private readonly string text;
        private readonly List<ITextSnapshotLine> lines = new List<ITextSnapshotLine>();

        /// <summary>
        /// CTOR. A "\r\n", "\r" or "\n" ends a line; the text after the last break is the last line.
        /// </summary>
        public TextSnapshot(ITextBuffer textBuffer, ITextVersion version, string text)
        {
            this.TextBuffer = textBuffer;
            this.Version = version;
            this.text = text;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r' || text[i] == '\n')
                {
                    int breakLength = (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ? 2 : 1;
                    this.lines.Add(new TextSnapshotLine(this, this.lines.Count, start, i - start));
                    i += breakLength - 1;
                    start = i + 1;
                }
            }
            this.lines.Add(new TextSnapshotLine(this, this.lines.Count, start, text.Length - start));
        }

        /// <summary>
        /// The buffer this snapshot belongs to
        /// </summary>
        public ITextBuffer TextBuffer { get; }

        /// <summary>
        /// The version of this snapshot
        /// </summary>
        public ITextVersion Version { get; }

        /// <summary>
        /// Number of characters
        /// </summary>
        public int Length
        {
            get
            {
                return this.text.Length;
            }
        }

        /// <summary>
        /// Number of lines
        /// </summary>
        public int LineCount
        {
            get
            {
                return this.lines.Count;
            }
        }

        /// <summary>
        /// The lines, in order
        /// </summary>
        public IEnumerable<ITextSnapshotLine> Lines
        {
            get
            {
                return this.lines;
            }
        }

        /// <summary>
        /// The whole text
        /// </summary>
        public string GetText()
        {
            return this.text;
        }

        /// <summary>
        /// The text of a span
        /// </summary>
        public string GetText(Span span)
        {
            return this.text.Substring(span.Start, span.Length);
        }

        /// <summary>
        /// The line of a line number
        /// </summary>
        public ITextSnapshotLine GetLineFromLineNumber(int lineNumber)
        {
            return this.lines[lineNumber];
        }

        /// <summary>
        /// The line that holds a position: the last one that starts at or before it
        /// </summary>
        public ITextSnapshotLine GetLineFromPosition(int position)
        {
            return this.lines.Last(line => line.Start.Position <= position);
        }

        public IContentType ContentType { get { throw new NotSupportedException(); } }
        public char this[int position] { get { throw new NotSupportedException(); } }
        public string GetText(int startIndex, int length) { throw new NotSupportedException(); }
        public char[] ToCharArray(int startIndex, int length) { throw new NotSupportedException(); }
        public void CopyTo(int sourceIndex, char[] destination, int destinationIndex, int count) { throw new NotSupportedException(); }
        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode) { throw new NotSupportedException(); }
        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) { throw new NotSupportedException(); }
        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) { throw new NotSupportedException(); }
        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) { throw new NotSupportedException(); }
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) { throw new NotSupportedException(); }
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) { throw new NotSupportedException(); }
        public int GetLineNumberFromPosition(int position) { throw new NotSupportedException(); }
        public void Write(TextWriter writer, Span span) { throw new NotSupportedException(); }
        public void Write(TextWriter writer) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// One line of a snapshot, without its line break
    /// </summary>
    internal sealed class TextSnapshotLine : ITextSnapshotLine
    {
        /// <summary>
        /// CTOR
        /// </summary>
        public TextSnapshotLine(ITextSnapshot snapshot, int lineNumber, int start, int length)
        {
            this.Snapshot = snapshot;
            this.LineNumber = lineNumber;
            this.Start = new SnapshotPoint(snapshot, start);
            this.Length = length;
        }

        /// <summary>
        /// The snapshot of the line
        /// </summary>
        public ITextSnapshot Snapshot { get; }

        /// <summary>
        /// Number of the line, from 0
        /// </summary>
        public int LineNumber { get; }

        /// <summary>
        /// Its first character
        /// </summary>
        public SnapshotPoint Start { get; }

        /// <summary>
        /// Number of characters before the line break
        /// </summary>
        public int Length { get; }

        /// <summary>
        /// The point right before the line break
        /// </summary>
        public SnapshotPoint End
        {
            get
            {
                return this.Start + this.Length;
            }
        }

        /// <summary>
        /// The text of the line, without its line break
        /// </summary>
        public string GetText()
        {
            return this.Snapshot.GetText(new Span(this.Start.Position, this.Length));
        }

        public SnapshotSpan Extent { get { throw new NotSupportedException(); } }
        public SnapshotSpan ExtentIncludingLineBreak { get { throw new NotSupportedException(); } }
        public SnapshotPoint EndIncludingLineBreak { get { throw new NotSupportedException(); } }
        public int LengthIncludingLineBreak { get { throw new NotSupportedException(); } }
        public int LineBreakLength { get { throw new NotSupportedException(); } }
        public string GetTextIncludingLineBreak() { throw new NotSupportedException(); }
        public string GetLineBreakText() { throw new NotSupportedException(); }
    }

    /// <summary>
    /// A version of a buffer: once the buffer is edited, it holds the change and the next version
    /// </summary>
    internal sealed class TextVersion : ITextVersion
    {
        /// <summary>
        /// CTOR
        /// </summary>
        public TextVersion(ITextBuffer textBuffer, int versionNumber, int length)
        {
            this.TextBuffer = textBuffer;
            this.VersionNumber = versionNumber;
            this.Length = length;
        }

        /// <summary>
        /// The buffer of this version
        /// </summary>
        public ITextBuffer TextBuffer { get; }

        /// <summary>
        /// Number of the version, from 0
        /// </summary>
        public int VersionNumber { get; }

        /// <summary>
        /// Length of the text in this version
        /// </summary>
        public int Length { get; }

        /// <summary>
        /// The version after this one; null for the latest
        /// </summary>
        public ITextVersion Next { get; private set; }

        /// <summary>
        /// The changes that lead to the next version; null for the latest
        /// </summary>
        public INormalizedTextChangeCollection Changes { get; private set; }

        /// <summary>
        /// Records the change that ends this version and makes the next one
        /// </summary>
        public TextVersion CreateNext(ITextChange change, int length)
        {
            var next = new TextVersion(this.TextBuffer, this.VersionNumber + 1, length);
            this.Changes = new TextChangeCollection(new[] { change });
            this.Next = next;
            return next;
        }

        public int ReiteratedVersionNumber { get { throw new NotSupportedException(); } }
        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode) { throw new NotSupportedException(); }
        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) { throw new NotSupportedException(); }
        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) { throw new NotSupportedException(); }
        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) { throw new NotSupportedException(); }
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) { throw new NotSupportedException(); }
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) { throw new NotSupportedException(); }
        public ITrackingSpan CreateCustomTrackingSpan(Span span, TrackingFidelityMode trackingFidelity, object customState, CustomTrackToVersion behavior) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// One edit: the text at a position that was replaced, and what replaced it
    /// </summary>
    internal sealed class TextChange : ITextChange
    {
        /// <summary>
        /// CTOR
        /// </summary>
        public TextChange(int position, string oldText, string newText)
        {
            this.OldPosition = position;
            this.OldText = oldText;
            this.NewText = newText;
        }

        /// <summary>
        /// Where the change starts before it
        /// </summary>
        public int OldPosition { get; }

        /// <summary>
        /// Text that was replaced
        /// </summary>
        public string OldText { get; }

        /// <summary>
        /// Text that replaced it
        /// </summary>
        public string NewText { get; }

        /// <summary>
        /// Where the change starts after it
        /// </summary>
        public int NewPosition
        {
            get
            {
                return this.OldPosition;
            }
        }

        /// <summary>
        /// Length of the replaced text
        /// </summary>
        public int OldLength
        {
            get
            {
                return this.OldText.Length;
            }
        }

        /// <summary>
        /// Length of the new text
        /// </summary>
        public int NewLength
        {
            get
            {
                return this.NewText.Length;
            }
        }

        /// <summary>
        /// End of the replaced text
        /// </summary>
        public int OldEnd
        {
            get
            {
                return this.OldPosition + this.OldLength;
            }
        }

        /// <summary>
        /// End of the new text
        /// </summary>
        public int NewEnd
        {
            get
            {
                return this.NewPosition + this.NewLength;
            }
        }

        public Span OldSpan { get { throw new NotSupportedException(); } }
        public Span NewSpan { get { throw new NotSupportedException(); } }
        public int Delta { get { throw new NotSupportedException(); } }
        public int LineCountDelta { get { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// The changes between two versions, in order
    /// </summary>
    internal sealed class TextChangeCollection : ReadOnlyCollection<ITextChange>, INormalizedTextChangeCollection
    {
        /// <summary>
        /// CTOR
        /// </summary>
        public TextChangeCollection(IList<ITextChange> changes)
            : base(changes)
        {
        }

        public bool IncludesLineChanges { get { throw new NotSupportedException(); } }
    }
}
