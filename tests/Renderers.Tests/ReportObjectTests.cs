/*
 * Covers reading a report back from a binary-serialized stream, and the weak-reference journal
 * that finds master pages by PageID. The journal tests check that the first page added wins, that
 * lookup is case-sensitive, and that an entry disappears once nothing else holds its page.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using SPA.App_Code;
using SPA.Pages;
using SPACommon.Objects;
using Xunit;

namespace Renderers.Tests
{
    public class ReportObjectTests
    {
        [Fact]
        public void DeserializeReportObjectGivesBackABinarySerializedReport()
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, TestData.Report(2));
            // Rewinds the stream so deserialization starts at the first byte instead of at the
            // end, where Serialize left it.
            stream.Position = 0;

            ReportOutput report = RendererUtils.DeserializeReportObject(stream);

            Assert.Equal(2, report.ReportTypeId);
            Assert.Equal(new[] { TestData.Alpha }, report.ProjectKeys);
            Assert.Equal(3, report.OutputItems.Count);
            ReportOutputItem item = report.OutputItems[1];
            Assert.Equal("Negative Float", item.Criteria.Name);
            Assert.Equal(1, item.ColumnNumber);
            // These are the same items as in TestData.Report: Negative Float matched ids 2, 3 and
            // 4, so its raw score is 3 × 1.5 = 4.5.
            Assert.Equal(new[] { "2", "3", "4" }, item.Score[TestData.Alpha].MatchedIds);
            Assert.Equal("Task 4", item.Score[TestData.Alpha].MatchedTasks[2].Name);
            Assert.Equal(4.5, item.FullScoresByProject[TestData.Alpha][0].Raw);
        }

        [Fact]
        public void JournalFindsAPageByIdAndIgnoresASecondPageWithTheSameId()
        {
            WeakReferenceJournal journal = new WeakReferenceJournal();
            MasterPage first = new MasterPage { PageID = "scores" };
            MasterPage second = new MasterPage { PageID = "scores" };

            journal.Add(first);
            journal.Add(second);

            // The second page with the same id does not replace the first, and "Scores" with a
            // capital finds nothing.
            Assert.Same(first, journal["scores"]);
            Assert.Null(journal["Scores"]);
            // Keeps the second page alive past the lookups, so finding the first cannot be due to
            // the second having been collected.
            GC.KeepAlive(second);
        }

        [Fact]
        public void JournalDropsAPageOnceItIsCollected()
        {
            WeakReferenceJournal journal = new WeakReferenceJournal();
            // The page is added in a non-inlined method so that no local in this method still
            // refers to it when the collector runs.
            AddPage(journal, "scores");

            // Collect, wait for finalizers, then collect again, so objects freed only after
            // finalization are reclaimed by the second pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.Null(journal["scores"]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddPage(WeakReferenceJournal journal, string pageID)
        {
            MasterPage page = new MasterPage { PageID = pageID };
            journal.Add(page);
            Assert.Same(page, journal[pageID]);
        }
    }
}
