/*
 * Checks what a Report turns into: the text report and the one-line-per-fact listing in the active
 * language, the PNG snapshot from the main form, and the health score with its verdict bands. A
 * scanned report keeps markers until Localized makes a resolved copy, so one scan can be exported
 * in any language. The language is global, so the finally blocks set it back to 0 for the other
 * tests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace AtlasNebula.Tests
{
    public class ReportTests
    {
        [Fact]
        public void TheTextReportHoldsEverySectionOfTheModeInTheActiveLanguage()
        {
            var raw = Repository.Scan("laptop.wmi");
            string laptop = raw.Localized().ToText(true, new BenchState());
            // The same scan is rendered once in laptop mode and once in PC mode, and only laptop
            // mode may hold the battery section.
            string pc = raw.Localized().ToText(false, new BenchState());
            Assert.StartsWith("ATLAS NEBULA — hardware report", laptop);
            Assert.Contains("Mode: Laptop", laptop);
            Assert.Contains("Health: 100/100 — EXCELLENT", laptop);
            // The newline before each title checks that every section title starts its own line.
            foreach (string title in new[] { "PROCESSOR", "GRAPHICS CARD", "MEMORY (RAM)", "STORAGE", "BATTERY", "MOTHERBOARD", "SYSTEM", "DISPLAYS", "NETWORK" })
                Assert.Contains("\n" + title, laptop);
            Assert.Contains("Cores / threads: 4 / 8", laptop);
            Assert.Contains("Charge cycles: 214", laptop);
            Assert.DoesNotContain("BATTERY", pc);
            Assert.EndsWith("Created with Atlas Nebula." + Environment.NewLine, laptop);
            // An export after a language switch is in the new language, from the same scan.
            Loc.Set(3);
            // The text is resolved again under language 3, without a new scan.
            try { Assert.Contains("Ladezyklen: 214", raw.Localized().ToText(true, new BenchState())); }
            finally { Loc.Set(0); }
        }

        [Fact]
        public void TheListingGivesTheFactsTheBenchmarksAndTheFooter()
        {
            var r = Repository.Scan("laptop.wmi").Localized();
            var bench = new BenchState();
            // The benchmark results are set by hand, and the GPU result is marked failed.
            bench["cpu1"].Result = Loc.N(1234);
            bench["ram"].Result = Loc.N(21.5, "0.0") + " " + Loc.K("gb_s");
            bench["gpu"].Result = Loc.K("b_cancelled");
            bench["gpu"].Failed = true;
            // Removing empty entries drops blank lines, so the indexes below count only text
            // lines.
            var lines = r.ToListing(true, bench).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Processor: 11th Gen Intel(R) Core(TM) i7-1165G7 @ 2.80GHz (4 cores / 8 threads)", lines[0]);
            Assert.Equal("Graphics card: NVIDIA GeForce MX450 (2 GB)", lines[1]);
            Assert.Equal("Integrated graphics: Intel(R) Iris(R) Xe Graphics", lines[2]);
            Assert.Equal("RAM: 16 GB · 3,200 MHz (2 × 8 GB)", lines[3]);
            Assert.Equal("Storage: Samsung SSD 980 PRO 512GB 512 GB — healthy, 96% life left", lines[4]);
            Assert.Contains("Battery: health 86%, 214 charge cycles", lines);
            // A CPU run with no result shows a dash in its place.
            Assert.Contains("CPU benchmark: 1,234 (1 thread) / — (all threads)", lines);
            Assert.Contains("Memory speed: 21.5 GB/s", lines);
            // A failed benchmark leaves no line in the listing.
            Assert.DoesNotContain(lines, l => l.StartsWith("3D test"));
            // In laptop mode the OS line sits four lines from the end, and the footer line is
            // last.
            Assert.Equal("OS: Microsoft Windows 11 Pro", lines[lines.Length - 4]);
            Assert.StartsWith("Checked with Atlas Nebula · ", lines.Last());
            Assert.EndsWith("health score 100/100 (EXCELLENT)", lines.Last());
            Assert.DoesNotContain(r.ToListing(false, bench), "Battery:");
        }

        [Fact]
        public void SnapshotSavesThePageAsAPngTwiceTheWindowWidth()
        {
            Repository.WithForm("laptop.wmi", f =>
            {
                // ExportPath is private and is called by reflection. It gives the file the PNG is
                // written to, and the finally block deletes it.
                string path = (string)Repository.Call(f, "ExportPath", ".png");
                try
                {
                    Repository.Call(f, "SavePng");
                    using (var img = Image.FromFile(path))
                    {
                        // The snapshot is twice the client width, and it is taller than it is
                        // wide.
                        Assert.Equal(f.ClientSize.Width * 2, img.Width);
                        Assert.True(img.Height > img.Width);
                    }
                }
                finally { File.Delete(path); }
            });
        }

        /// <summary>
        /// Builds a Report from the given issues alone, without a scan.
        /// </summary>
        static Report WithIssues(params Issue[] issues)
        {
            var r = new Report();
            r.Issues.AddRange(issues);
            return r;
        }

        [Fact]
        public void TheScoreCountsLaptopOnlyIssuesInLaptopModeAndStaysWithin0To100()
        {
            // Outside laptop mode the LaptopOnly 25 is skipped, so 100 − 30 − 0 = 70. In laptop
            // mode it counts, so 100 − 30 − 25 = 45.
            var r = WithIssues(new Issue { Penalty = 30 }, new Issue { Penalty = 25, LaptopOnly = true }, new Issue { Penalty = 0 });
            Assert.Equal(70, r.Score(false));
            Assert.Equal(45, r.Score(true));
            // A penalty of 115 clamps to 0, and a negative penalty would give 105, which clamps to
            // 100.
            Assert.Equal(0, WithIssues(new Issue { Penalty = 80 }, new Issue { Penalty = 35 }).Score(false));
            Assert.Equal(100, WithIssues(new Issue { Penalty = -5 }).Score(false));
        }

        /// <summary>
        /// The bands are 90 and up EXCELLENT, 75 to 89 GOOD, 50 to 74 HAS ISSUES and below 50 NEEDS
        /// ATTENTION, and each has its own level.
        /// </summary>
        [Theory]
        [InlineData(100, "EXCELLENT", "Good")]
        [InlineData(90, "EXCELLENT", "Good")]
        [InlineData(89, "GOOD", "Good")]
        [InlineData(75, "GOOD", "Good")]
        [InlineData(74, "HAS ISSUES", "Warn")]
        [InlineData(50, "HAS ISSUES", "Warn")]
        [InlineData(49, "NEEDS ATTENTION", "Bad")]
        [InlineData(0, "NEEDS ATTENTION", "Bad")]
        public void EachScoreBandHasItsVerdict(int score, string verdict, string level)
        {
            Loc.Set(0);
            Assert.Equal(verdict, Report.Verdict(score));
            Assert.Equal(level, Report.VerdictLevel(score).ToString());
        }

        [Fact]
        public void LocalizedResolvesACopyAndLeavesTheRawReportUnresolved()
        {
            var raw = Repository.Scan("laptop.wmi");
            // The raw title is an unresolved marker, and each call to Localized resolves a copy in
            // the current language.
            string title = raw.Sections[0].Title;
            Assert.Equal("PROCESSOR", raw.Localized().Sections[0].Title);
            Loc.Set(1);
            try { Assert.Equal("PROCESSEUR", raw.Localized().Sections[0].Title); }
            finally { Loc.Set(0); }
            // Resolving leaves the raw report as it was.
            Assert.Equal(title, raw.Sections[0].Title);
            Assert.NotEqual("PROCESSOR", title);
            Assert.Equal("PROCESSOR", Loc.X(title));
        }
    }
}
