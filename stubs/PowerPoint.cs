// Stand-in for Microsoft PowerPoint and its automation library (Microsoft.Office.Interop.PowerPoint,
// with MsoTriState of Microsoft.Office.Core), which need PowerPoint itself. It holds the members
// that the renderers call and does the work on real .pptx files through DocumentFormat.OpenXml: a
// presentation is read into memory when it is opened and written only by SaveAs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The real MsoTriState also has msoCTrue, msoTriStateToggle and msoTriStateMixed, while this
    /// stub defines only these two.
    /// </summary>
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSaveAsFileType
    {
        ppSaveAsPresentation = 1
    }

    public class _Application
    {
        public MsoTriState Visible { get; set; }

        public Presentations Presentations { get; } = new Presentations();

        /// <summary>
        /// This does nothing in the stub, whereas the real Quit closes PowerPoint.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Application : _Application
    {
    }

    public class Presentations
    {
        /// <summary>
        /// ReadOnly, Untitled and WithWindow are ignored here, so the copy in memory is always
        /// editable and no window opens. The real Open honours them and adds the presentation to
        /// Presentations.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse,
            MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            MemoryStream stream = new MemoryStream();
            stream.Write(File.ReadAllBytes(FileName));
            return new Presentation(PresentationDocument.Open(stream, true));
        }
    }

    public class Presentation
    {
        private readonly PresentationDocument document;

        internal Presentation(PresentationDocument document)
        {
            this.document = document;
        }

        public IEnumerable Slides
        {
            get
            {
                PresentationPart part = document.PresentationPart;
                return part.Presentation.SlideIdList.Elements<P.SlideId>()
                    .Select(id => new Slide((SlidePart)part.GetPartById(id.RelationshipId))).ToList();
            }
        }

        /// <summary>Writes the presentation as it is now, as a .pptx.</summary>
        public void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsPresentation,
            MsoTriState EmbedTrueTypeFonts = MsoTriState.msoFalse)
        {
            // FileFormat and EmbedTrueTypeFonts are ignored here, and the open presentation keeps
            // its in-memory copy. The real SaveAs uses the format given, and the presentation
            // takes the new file name.
            document.Clone(FileName).Dispose();
        }

        public void Close()
        {
            document.Dispose();
        }

        /// <summary>
        /// This is empty here, whereas the real NewWindow opens another window on the presentation.
        /// </summary>
        public void NewWindow()
        {
        }
    }

    public class Slide
    {
        private readonly SlidePart part;

        internal Slide(SlidePart part)
        {
            this.part = part;
        }

        public IEnumerable Shapes
        {
            get
            {
                return part.Slide.CommonSlideData.ShapeTree.Elements()
                    .Where(e => !(e is P.NonVisualGroupShapeProperties || e is P.GroupShapeProperties))
                    .Select(e => new Shape(e)).ToList();
            }
        }
    }

    /// <summary>A slide's shape, or the shape of a table cell (an a:tc element).</summary>
    public class Shape
    {
        private readonly OpenXmlElement element;
        private Table table;

        internal Shape(OpenXmlElement element)
        {
            this.element = element;
        }

        private OpenXmlCompositeElement TextBody
        {
            get
            {
                A.TableCell cell = element as A.TableCell;
                return cell != null ? (OpenXmlCompositeElement)cell.TextBody : (element as P.Shape)?.TextBody;
            }
        }

        public MsoTriState HasTextFrame
        {
            get { return TextBody != null ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
        }

        public MsoTriState HasTable
        {
            get { return element is P.GraphicFrame && element.Descendants<A.Table>().Any() ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
        }

        public TextFrame TextFrame
        {
            get { return new TextFrame(TextBody); }
        }

        /// <summary>The same Table object on every call.</summary>
        public Table Table
        {
            get { return table ?? (table = new Table(element.Descendants<A.Table>().First())); }
        }
    }

    public class TextFrame
    {
        internal TextFrame(OpenXmlCompositeElement body)
        {
            TextRange = new TextRange(body);
        }

        public TextRange TextRange { get; private set; }

        public MsoTriState HasText
        {
            get { return TextRange.Text.Length > 0 ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
        }
    }

    public class TextRange
    {
        private readonly OpenXmlCompositeElement body;

        internal TextRange(OpenXmlCompositeElement body)
        {
            this.body = body;
        }

        /// <summary>
        /// The paragraphs' text joined by "\r". A write leaves one paragraph that keeps the format of
        /// the first paragraph and run.
        /// </summary>
        public string Text
        {
            get
            {
                return String.Join("\r", body.Elements<A.Paragraph>().Select(p => String.Concat(p.Descendants<A.Text>().Select(t => t.Text))));
            }
            // A value holding \r stays one paragraph in this stub, while the real TextRange splits
            // it into paragraphs.
            set
            {
                A.Paragraph first = body.Elements<A.Paragraph>().FirstOrDefault();
                A.Paragraph paragraph = new A.Paragraph();
                if (first?.ParagraphProperties != null)
                {
                    paragraph.Append(first.ParagraphProperties.CloneNode(true));
                }
                if (value.Length > 0)
                {
                    A.Run run = new A.Run();
                    A.RunProperties runProperties = first?.Descendants<A.RunProperties>().FirstOrDefault();
                    if (runProperties != null)
                    {
                        run.Append(runProperties.CloneNode(true));
                    }
                    run.Append(new A.Text(value));
                    paragraph.Append(run);
                }
                body.RemoveAllChildren<A.Paragraph>();
                body.Append(paragraph);
            }
        }
    }

    public class Table
    {
        internal readonly A.Table Element;

        internal Table(A.Table element)
        {
            Element = element;
        }

        public Rows Rows
        {
            get { return new Rows(this); }
        }

        public Columns Columns
        {
            get { return new Columns(this); }
        }

        /// <summary>Appends a copy of the last element with the text of its cells emptied.</summary>
        internal static T AppendEmptyCopy<T>(OpenXmlElement parent, T last) where T : OpenXmlElement
        {
            T copy = (T)last.CloneNode(true);
            foreach (A.TextBody body in copy.Descendants<A.TextBody>())
            {
                new TextRange(body).Text = "";
            }
            parent.Append(copy);
            return copy;
        }
    }

    /// <summary>A table's rows, 1-based; the walk goes by index, so rows added during it are walked too.</summary>
    public class Rows : IEnumerable
    {
        private readonly Table table;

        internal Rows(Table table)
        {
            this.table = table;
        }

        public int Count
        {
            get { return table.Element.Elements<A.TableRow>().Count(); }
        }

        public Row this[int index]
        {
            get { return new Row(table.Element.Elements<A.TableRow>().ElementAt(index - 1)); }
        }

        /// <summary>Appends a row of empty cells shaped like the last row.</summary>
        public Row Add(int BeforeRow = -1)
        {
            // BeforeRow is ignored, so the row always goes at the end. The real Add inserts before
            // that row when one is given.
            A.TableRow last = table.Element.Elements<A.TableRow>().Last();
            return new Row(Table.AppendEmptyCopy(table.Element, last));
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
            {
                yield return this[i];
            }
        }
    }

    public class Row
    {
        internal Row(A.TableRow element)
        {
            Cells = new CellRange(() => element.Elements<A.TableCell>());
        }

        public CellRange Cells { get; private set; }
    }

    /// <summary>A table's columns; Add appends a grid column and an empty cell to every row.</summary>
    public class Columns
    {
        private readonly Table table;

        internal Columns(Table table)
        {
            this.table = table;
        }

        /// <summary>
        /// BeforeColumn is ignored, so the column always goes at the end, unlike the real Add.
        /// </summary>
        public Column Add(int BeforeColumn = -1)
        {
            A.TableGrid grid = table.Element.TableGrid;
            grid.Append(grid.Elements<A.GridColumn>().Last().CloneNode(true));
            foreach (A.TableRow row in table.Element.Elements<A.TableRow>())
            {
                Table.AppendEmptyCopy(row, row.Elements<A.TableCell>().Last());
            }
            int index = grid.Elements<A.GridColumn>().Count();
            return new Column(() => table.Element.Elements<A.TableRow>().Select(r => r.Elements<A.TableCell>().ElementAt(index - 1)));
        }
    }

    public class Column
    {
        internal Column(Func<IEnumerable<A.TableCell>> cells)
        {
            Cells = new CellRange(cells);
        }

        public CellRange Cells { get; private set; }
    }

    /// <summary>The cells of a row or column, 1-based and walked by index.</summary>
    public class CellRange : IEnumerable
    {
        private readonly Func<IEnumerable<A.TableCell>> cells;

        internal CellRange(Func<IEnumerable<A.TableCell>> cells)
        {
            this.cells = cells;
        }

        public int Count
        {
            get { return cells().Count(); }
        }

        public Cell this[int index]
        {
            get { return new Cell(cells().ElementAt(index - 1)); }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
            {
                yield return this[i];
            }
        }
    }

    public class Cell
    {
        internal Cell(A.TableCell element)
        {
            Shape = new Shape(element);
        }

        public Shape Shape { get; private set; }
    }
}
