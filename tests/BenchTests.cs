/*
 * Runs each benchmark of Bench on an item of a new BenchState and checks its result text (resolved
 * in language 0), its level, progress and failed flag. A cancel function that returns true from
 * the start checks that every benchmark stops early and marks itself cancelled. The stress tests
 * start loops that report through a callback. They poll the shared BenchState until the live
 * readings appear, clear the stress flag, and then wait for the readings to go away.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AtlasNebula.Tests
{
    public class BenchTests
    {
        /// <summary>
        /// These static fields of Bench stay set for the rest of the process, so later runs in
        /// other classes get the short values too. The 32 MB here is the size the memory check must
        /// report in TheMemoryCheckFindsNoErrors.
        /// </summary>
        static BenchTests()
        {
            // shorter runs than the card's, the same code
            Bench.CpuSeconds = 0.6;
            Bench.GpuSeconds = 1.5;
            Bench.MemTestMB = 32;
            Bench.DiskMB = 16;
        }

        /// <summary>
        /// Takes the item for the key from a fresh BenchState, so no earlier result carries over,
        /// and resets its progress. It then runs the benchmark on the test thread and returns when
        /// it ends. A null cancel becomes one that never cancels.
        /// </summary>
        static BenchItem Run(string key, Action<BenchItem, Func<bool>> run, Func<bool> cancel = null)
        {
            Loc.Set(0);
            var it = new BenchState()[key];
            it.Progress = 0;
            run(it, cancel ?? (() => false));
            return it;
        }

        /// <summary>
        /// Resolves the result, keeps the text before the first space and drops the group
        /// separators. For example, a result of 21.5 GB/s gives 21.5, and 1,234 gives 1234.
        /// </summary>
        static double Number(string marker) { return double.Parse(Loc.X(marker).Split(' ')[0].Replace(",", "")); }

        [Fact]
        public void TheCpuBenchmarksScorePoints()
        {
            var one = Run("cpu1", Bench.RunCpu1);
            var all = Run("cpun", Bench.RunCpuN);
            Assert.True(Number(one.Result) > 0);
            Assert.True(Number(all.Result) > 0);
            Assert.False(one.Failed);
        }

        [Fact]
        public void TheMemorySpeedIsInGBps()
        {
            var it = Run("ram", Bench.RunRam);
            Assert.EndsWith(" GB/s", Loc.X(it.Result));
            Assert.True(Number(it.Result) > 0);
        }

        [Fact]
        public void TheMemoryCheckFindsNoErrors()
        {
            var it = Run("memtest", Bench.RunMemTest);
            // The 32 MB in the text comes from MemTestMB above, and a finished run leaves Progress
            // at 1.
            Assert.Equal("no errors · 32 MB", Loc.X(it.Result));
            Assert.Equal(Level.Good, it.Level);
            Assert.Equal(1, it.Progress);
        }

        [Fact]
        public void TheDiskTestWritesReadsAndRemovesItsFile()
        {
            var it = Run("disk", Bench.RunDisk);
            // Once every " MB/s" is removed, the text must split at '/' into exactly two positive
            // numbers.
            string[] speeds = Loc.X(it.Result).Replace(" MB/s", "").Split('/');
            Assert.Equal(2, speeds.Length);
            Assert.All(speeds, s => Assert.True(double.Parse(s.Replace(",", "")) > 0));
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "atlas-nebula-*.tmp"));
        }

        [Fact]
        public void The3DTestGivesTheAverageFrameRate()
        {
            var it = Run("gpu", Bench.RunGpu);
            Assert.EndsWith(" FPS", Loc.X(it.Result));
            Assert.True(Number(it.Result) > 0);
            Assert.False(it.Failed);
        }

        [Theory]
        [InlineData("cpu1")]
        [InlineData("cpun")]
        [InlineData("ram")]
        [InlineData("memtest")]
        [InlineData("disk")]
        [InlineData("gpu")]
        public void ACancelledRunStopsEarlyWithoutAResult(string key)
        {
            // The casts give the chain of conditionals a delegate type, because method groups
            // alone have none.
            Action<BenchItem, Func<bool>> run = key == "cpu1" ? Bench.RunCpu1 : key == "cpun" ? Bench.RunCpuN : key == "ram" ? (Action<BenchItem, Func<bool>>)Bench.RunRam
                                              : key == "memtest" ? Bench.RunMemTest : key == "disk" ? (Action<BenchItem, Func<bool>>)Bench.RunDisk : Bench.RunGpu;
            var started = DateTime.Now;
            // Cancel is true from the first check, so each run must end in under 1.2 seconds, less
            // than one GPU run of 1.5 seconds.
            var it = Run(key, run, () => true);
            Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(1.2));
            Assert.Equal("cancelled", Loc.X(it.Result));
            Assert.True(it.Failed);
        }

        /// <summary>
        /// Polls every 50 ms for up to 15 seconds, then asserts once more, so a timeout fails the
        /// test instead of hanging it.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            var until = DateTime.Now.AddSeconds(15);
            while (!done() && DateTime.Now < until) Thread.Sleep(50);
            Assert.True(done());
        }

        [Fact]
        public void TheCpuStressMeasuresTheLoadUntilStopped()
        {
            // The clock and temperature expected below are taken from the laptop repository file.
            Repository.Use("laptop.wmi");
            var st = new BenchState { CpuStress = true };
            int calls = 0;
            // Interlocked keeps the count right if the callback runs off the test thread. At least
            // two updates are expected by the end.
            Bench.StartCpuStress(st, () => Interlocked.Increment(ref calls));
            WaitFor(() => st.LiveLoad > 50);
            Assert.Equal("2.80 GHz", Loc.X(st.LiveClock));
            Assert.Equal("52 °C", Loc.X(st.LiveTemp));
            // Clearing the flag stops the loop. A negative load and a null clock show that the
            // live readings are gone.
            st.CpuStress = false;
            WaitFor(() => st.LiveLoad < 0);
            Assert.Null(st.LiveClock);
            Assert.True(calls >= 2);
        }

        [Fact]
        public void TheGpuStressRunsTheWindowUntilStopped()
        {
            var st = new BenchState { GpuStress = true };
            Bench.StartGpuStress(st, () => { });
            WaitFor(() => st.GpuStressFps > 0);
            st.GpuStress = false;
            // A positive frame rate marks the running window, and a negative one marks that it has
            // stopped.
            WaitFor(() => st.GpuStressFps < 0);
        }
    }
}
