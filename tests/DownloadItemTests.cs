/*
 * Checks DownloadItem's completeness flag and its two display texts with one theory table per
 * rule. The local-state texts run under the invariant culture through JobTests.Invariant, so their
 * one-decimal sizes read the same on every machine.
 */
using PriteTra;
using Xunit;

namespace DownloadLinks.Tests
{
    // Rules of job 5: an item's state and its display texts.
    public class DownloadItemTests
    {
        /// <summary>
        /// In these cases Done and Skipped count as complete whatever the local scan found, while
        /// Waiting counts as complete only when the scan found Complete or CompleteGuess.
        /// </summary>
        [Theory]
        [InlineData(ItemState.Done, LocalState.Unknown, true)]
        [InlineData(ItemState.Skipped, LocalState.New, true)]
        [InlineData(ItemState.Waiting, LocalState.CompleteGuess, true)]
        [InlineData(ItemState.Waiting, LocalState.Partial, false)]
        [InlineData(ItemState.Failed, LocalState.Complete, false)]
        public void IsCompleteFollowsScanOnlyWhileWaiting(ItemState state, LocalState local, bool complete)
        {
            Assert.Equal(complete, new DownloadItem { State = state, Local = local }.IsComplete);
        }

        /// <summary>
        /// Partial shows the local bytes and adds the server size only when Expected is not -1.
        /// Mismatch shows the gap to Expected, which is 3072 − 2048 = 1024 bytes, or 1.0 KB, in
        /// either direction.
        /// </summary>
        [Theory]
        [InlineData(LocalState.Partial, 512, 2048, "일부 받음 512 B / 2.0 KB → 이어받기")]
        [InlineData(LocalState.Partial, 512, -1, "일부 받음 512 B → 이어받기")]
        [InlineData(LocalState.Mismatch, 3072, 2048, "크기 다름 (서버보다 1.0 KB 큼) → 다시 받기")]
        [InlineData(LocalState.Mismatch, 1024, 2048, "크기 다름 (서버보다 1.0 KB 작음) → 다시 받기")]
        public void LocalTextShowsSizes(LocalState local, long bytes, long expected, string text)
        {
            var it = new DownloadItem { Local = local, LocalBytes = bytes, Expected = expected };
            Assert.Equal(text, JobTests.Invariant(() => DownloadItem.LocalText(it)));
        }

        [Theory]
        [InlineData(ItemState.Waiting, "대기")]
        [InlineData(ItemState.Queued, "순서 대기")]
        [InlineData(ItemState.Downloading, "받는 중")]
        [InlineData(ItemState.Done, "완료")]
        [InlineData(ItemState.Skipped, "이미 있음")]
        [InlineData(ItemState.Failed, "실패")]
        [InlineData(ItemState.Canceled, "중지됨")]
        public void StateTextOfEachState(ItemState state, string text)
        {
            // Each state value maps to its own fixed text.
            Assert.Equal(text, DownloadItem.StateText(state));
        }
    }
}
