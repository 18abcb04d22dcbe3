/*
 * Tests of EnquiryDocumentLink's save, select and delete requests against a TestServer, and of the
 * error path when no server is running. Each request completes asynchronously. Run attaches a
 * RequestCompleted handler before starting the request and waits for it for up to ten seconds.
 * Select filters are set as properties on a fresh instance before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using mitedex;
using Xunit;

public class EnquiryDocumentLinkTests
{
    // Starts a request and waits for RequestCompleted
    static async Task<EnquiryDocumentLink> Run(EnquiryDocumentLink Link, Action<EnquiryDocumentLink> Request)
    {
        // TrySetResult lets the event fire more than once without throwing.
        TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
        Link.RequestCompleted += (s, e) => done.TrySetResult(true);
        Request(Link);
        // WhenAny returns whichever task finished first; Assert.Same fails the test when the delay
        // won.
        Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(10000)));
        return Link;
    }

    static IEnumerable<ulong?> Links(EnquiryDocumentLink Link)
    {
        // The IDs are sorted so that the asserts do not depend on the order the server returns
        // rows in.
        return Link.EnquiryDocumentLinks.Select(l => l.LinkID).OrderBy(id => id);
    }

    [Fact]
    public async Task SaveSelectAndDelete()
    {
        using (new TestServer())
        {
            List<EnquiryDocumentLink> links = new List<EnquiryDocumentLink>
            {
                new EnquiryDocumentLink(null, 7, 70, 'A', "claim", "20260105"),
                new EnquiryDocumentLink(null, 8, 80, 'B', "letter", "20260210"),
                new EnquiryDocumentLink(null, 9, 90, 'A', "reply", "20260320"),
            };
            OperationResult saved = (await Run(new EnquiryDocumentLink(), l => l.Save(links))).Result;
            // Three rows are inserted, none updated, and the first inserted ID is 1, so the rows
            // get IDs 1 to 3.
            Assert.Equal(new ulong?[] { 3, 0, 1 }, new[] { saved.RowsInserted, saved.RowsUpdated, saved.InsertID });

            // EnquiryCollection is a comma-separated list; enquiries 7 and 9 select links 1 and 3.
            Assert.Equal(new ulong?[] { 1, 3 }, Links(await Run(new EnquiryDocumentLink { EnquiryCollection = "7,9" }, l => l.Select())));
            // The date range covers the second and third dates, so links 2 and 3 are selected.
            Assert.Equal(new ulong?[] { 2, 3 }, Links(await Run(new EnquiryDocumentLink { LinkDateFrom = "20260201", LinkDateTo = "20260331" }, l => l.Select())));
            EnquiryDocumentLink phase = await Run(new EnquiryDocumentLink { Phase = 'B' }, l => l.Select());
            Assert.Equal("letter", phase.EnquiryDocumentLinks.Single().Details);

            // Deleting link 2 removes one row, and a later unfiltered Select returns 1 and 3.
            Assert.Equal(1UL, (await Run(new EnquiryDocumentLink(2), l => l.Delete())).Result.RowsDeleted);
            Assert.Equal(new ulong?[] { 1, 3 }, Links(await Run(new EnquiryDocumentLink(), l => l.Select())));
        }
    }

    [Fact]
    public async Task NoServerReportsTheError()
    {
        // With no TestServer running, RequestCompleted still fires, carrying a non-empty error
        // message and an empty link list.
        EnquiryDocumentLink select = await Run(new EnquiryDocumentLink(), l => l.Select());
        EnquiryDocumentLink save = await Run(new EnquiryDocumentLink(null, 7), l => l.Save());
        Assert.NotEqual("", select.Result.Message);
        Assert.NotEqual("", save.Result.Message);
        Assert.Empty(select.EnquiryDocumentLinks);
    }
}
